using LANNOLOR.Chart.TimeSeries;

namespace LANNOLOR.Amelia.ResultView.Interface
{
    /// <summary>
    /// One series to plot: its time (OLE automation dates) and values, and where it comes from.
    /// </summary>
    public class TSPlotData
    {
        public int TimeStepCount { get; set; }
        public double[] XValues { get; set; }
        public double[] YValues { get; set; }
        public TimeValueType DataType { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string FullId { get; set; }
        public string FilePath { get; set; }
        public string ItemTypeInfo { get; set; }
        public string ElementId { get; set; }
        public double DeleteData { get; set; }
        public string Target { get; set; }
        public string Group { get; set; }
    }
}
