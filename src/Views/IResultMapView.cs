namespace LANNOLOR.Amelia.ResultView.Views
{
    /// <summary>
    /// The result map view as its presenter sees it.
    /// </summary>
    public interface IResultMapView : IResultView
    {
    }
}
