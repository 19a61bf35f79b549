namespace LANNOLOR.Amelia.ResultView.Constants
{
    /// <summary>
    /// UI extension site names for the ResultView module
    /// </summary>
    public class UIExtensionSiteNames : LANNOLOR.Amelia.ResultView.Interface.Constants.UIExtensionSiteNames
    {
    }
}
