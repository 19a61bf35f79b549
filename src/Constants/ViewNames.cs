/*
 * Holds the string names of the result map and tabular views.
 */
namespace LANNOLOR.Amelia.ResultView.Constants
{
    /// <summary>
    /// View names
    /// </summary>
    internal class ViewNames
    {
        public const string ResultMapView = "ResultMapView";        
        public const string ResultTabularView = "ResultTabularView";
    }
}
