namespace LANNOLOR.Amelia.ResultView.Constants
{
    /// <summary>
    /// Workspace names
    /// </summary>
    public class WorkspaceNames : LANNOLOR.Amelia.ResultView.Interface.Constants.WorkspaceNames
    {
    }
}
