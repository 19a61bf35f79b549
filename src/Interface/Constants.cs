namespace LANNOLOR.Amelia.ResultView.Interface.Constants
{
    /// <summary>
    /// Base classes of the module's name constants; the names themselves are in the module.
    /// </summary>
    public class CommandNames
    {
    }

    public class EventTopicNames
    {
    }

    public class UIExtensionSiteNames
    {
    }

    public class WorkspaceNames
    {
    }
}
