// Stand-in for the LANNOLOR chart time-series data classes: plotted series, chart style holders and their dictionary I/O.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LANNOLOR.Chart
{
    public static class ChartHelper
    {
        static readonly Random Rnd = new Random();
        static double _hue = Rnd.NextDouble();

        // Hues step by the golden ratio so successive colours stay far apart; dark = deeper colours for a white background.
        public static Color GetRandomColor(bool dark)
        {
            _hue = (_hue + 0.618034) % 1;
            double h = _hue * 6, v = dark ? 0.75 : 0.95, s = 0.85, f = h - Math.Floor(h);
            double p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            double[] c;
            switch ((int)h)
            {
                case 0: c = new[] { v, t, p }; break;
                case 1: c = new[] { q, v, p }; break;
                case 2: c = new[] { p, v, t }; break;
                case 3: c = new[] { p, q, v }; break;
                case 4: c = new[] { t, p, v }; break;
                default: c = new[] { v, p, q }; break;
            }
            return Color.FromArgb((int)(c[0] * 255), (int)(c[1] * 255), (int)(c[2] * 255));
        }
    }
}

namespace LANNOLOR.Chart.TimeSeries
{
    public enum TimeValueType { Instantaneous, Accumulated, StepAccumulated, MeanStepBackward, MeanStepForward }

    public class TimeSeriesData
    {
        public double[] XValues { get; set; }   // OLE automation dates
        public double[] YValues { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public double NullValue { get; set; }
    }

    public class TimeSeriesDataEx : TimeSeriesData
    {
        public string Id { get; set; }
        public string FilePath { get; set; }
        public string ItemTypeInfo { get; set; }
        public string ElementId { get; set; }
        public string Target { get; set; }
        public string Group { get; set; }

        public static TimeSeriesDataEx Parse(IDictionary<string, object> values)
        {
            return PropertyIoHelper.Fill(new TimeSeriesDataEx(), values);
        }

        public IDictionary<string, object> SaveWithoutData()
        {
            return PropertyIoHelper.Write(this, "XValues", "YValues");
        }
    }

    public class TimeSeriesChartStyle
    {
        public string Title { get; set; }        // null: the target name
        public string YAxisTitle { get; set; }   // null: the units of the left-axis series
        public string Y2AxisTitle { get; set; }  // null: the units of the right-axis series
        public bool ShowGrid { get; set; } = true;
    }

    // Writes an object's public read/write properties to a name → value dictionary and reads them back.
    public static class PropertyIoHelper
    {
        public static TimeSeriesChartStyle Read(Dictionary<string, object> values)
        {
            return Fill(new TimeSeriesChartStyle(), values);
        }

        public static Dictionary<string, object> Write(object o, params string[] skip)
        {
            return o.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && !skip.Contains(p.Name))
                .ToDictionary(p => p.Name, p => p.GetValue(o, null));
        }

        public static T Fill<T>(T o, IDictionary<string, object> values)
        {
            foreach (var p in typeof(T).GetProperties())
            {
                object v;
                if (p.CanWrite && values.TryGetValue(p.Name, out v))
                    p.SetValue(o, v == null || p.PropertyType.IsInstanceOfType(v) ? v : Convert.ChangeType(v, p.PropertyType), null);
            }
            return o;
        }
    }
}
