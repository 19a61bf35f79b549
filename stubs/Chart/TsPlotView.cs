// Stand-in for the LANNOLOR time-series plot control: a GDI+ line chart, one pane per target, two Y axes,
// a time cursor, and a legend tree (targets → series) that takes drops and has Add / Remove menus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using LANNOLOR.Chart.TimeSeries;

namespace LANNOLOR.Chart.TSPlot
{
    public class TimeSeriesStyle
    {
        public Color LineColor { get; set; }   // empty: the plot picks a colour and an axis
        public string TsItem { get; set; }
        public string FileName { get; set; }
        public string Name { get; set; }
        public string MUID { get; set; }
        public int YAxis { get; set; }         // 0 left, 1 right
    }

    public class TsPlotView : UserControl
    {
        public const string DefaultTarget = "Default";

        class Series { public TimeSeriesDataEx D; public TimeSeriesStyle St; }

        readonly List<Series> _series = new List<Series>();
        readonly List<string> _targets = new List<string>();
        readonly Dictionary<string, TimeSeriesChartStyle> _styles = new Dictionary<string, TimeSeriesChartStyle>();
        readonly TreeView _legend = new TreeView { Dock = DockStyle.Right, Width = 170, AllowDrop = true, HideSelection = false, ShowNodeToolTips = true };
        readonly ContextMenuStrip _menu = new ContextMenuStrip();
        DateTime? _cursor;

        public event DragEventHandler OnDroppedObject;
        public event EventHandler<string> OnAddItem;
        public event EventHandler TsPlotItemsChange;

        public TsPlotView()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.White;
            AllowDrop = true;
            Controls.Add(_legend);
            DragEventHandler enter = (s, e) => e.Effect = (e.AllowedEffect & DragDropEffects.Copy) != 0 ? DragDropEffects.Copy : e.AllowedEffect;
            DragEnter += enter;
            _legend.DragEnter += enter;
            DragDrop += (s, e) => OnDroppedObject?.Invoke(null, e);
            _legend.DragDrop += (s, e) =>
            {
                // A drop on a series row counts as a drop on its target.
                var n = _legend.GetNodeAt(_legend.PointToClient(new Point(e.X, e.Y)));
                if (n != null && n.Parent != null) n = n.Parent;
                OnDroppedObject?.Invoke(n == null ? null : new TreeListNode(n), e);
            };
            _legend.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) ShowMenu(e.Node, e.Location); };
        }

        public IEnumerable<string> AllPlottedItems => _series.Select(s => s.D.Id).ToList();

        public IList<string> OrderedTargets => _targets.ToList();

        // Target → its series ids in plot order (List<object> so a saved layout reads back as IList<object>).
        public IDictionary<string, List<object>> OrderDataIds =>
            _targets.ToDictionary(t => t, t => _series.Where(s => s.D.Target == t).Select(s => (object)s.D.Id).ToList());

        public IDictionary<TimeSeriesData, TimeSeriesStyle> TSDict => _series.ToDictionary(s => (TimeSeriesData)s.D, s => s.St);

        public IList<TimeSeriesDataEx> GetTsData() => _series.Select(s => s.D).ToList();

        public object GetChartStyle(string target) => PropertyIoHelper.Write(Style(target));

        public void UpdateChartStyles(IDictionary<string, TimeSeriesChartStyle> styles)
        {
            foreach (var kv in styles) _styles[kv.Key] = kv.Value;
            Invalidate();
        }

        public void ClearAll()
        {
            var had = _series.Count > 0;
            _series.Clear();
            Prune();
            Changed(had);
        }

        public void PlotTimeSeries(TimeSeriesDataEx data, TimeSeriesStyle style)
        {
            Add(data, style);
            Changed(true);
        }

        public void PlotTimeSeries(IDictionary<TimeSeriesData, TimeSeriesStyle> items)
        {
            foreach (var kv in items) Add((TimeSeriesDataEx)kv.Key, kv.Value);
            Changed(items.Count > 0);
        }

        // Replaces the values of plotted series with the same id; each keeps its name, unit, target and null value.
        public void UpdateTsData(IEnumerable<TimeSeriesDataEx> data)
        {
            var any = false;
            foreach (var d in data)
            {
                var s = _series.FirstOrDefault(x => Same(x.D.Id, d.Id));
                if (s == null || s.D == d || d.XValues == null) continue;
                s.D.XValues = d.XValues;
                s.D.YValues = d.YValues;
                any = true;
            }
            Changed(any);
        }

        public void RemoveTs(string id)
        {
            var n = _series.RemoveAll(s => Same(s.D.Id, id));
            Prune();
            Changed(n > 0);
        }

        public void UpdateAnimationStep(DateTime time)
        {
            _cursor = time;
            Invalidate();
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        TimeSeriesChartStyle Style(string target)
        {
            TimeSeriesChartStyle st;
            if (!_styles.TryGetValue(target, out st)) _styles[target] = st = new TimeSeriesChartStyle();
            return st;
        }

        void Add(TimeSeriesDataEx d, TimeSeriesStyle st)
        {
            if (string.IsNullOrEmpty(d.Target)) d.Target = DefaultTarget;
            _series.RemoveAll(s => Same(s.D.Id, d.Id));
            if (st.LineColor.IsEmpty)
            {
                // A bare style: a new colour, and the axis of a plotted series with the same unit (else 0 when empty, 1 otherwise).
                st.LineColor = ChartHelper.GetRandomColor(true);
                var same = _series.LastOrDefault(s => string.Equals(s.D.Unit, d.Unit, StringComparison.OrdinalIgnoreCase));
                st.YAxis = same != null ? same.St.YAxis : _series.Count == 0 ? 0 : 1;
            }
            _series.Add(new Series { D = d, St = st });
            if (!_targets.Contains(d.Target)) _targets.Add(d.Target);
            Prune();
        }

        void Prune()
        {
            _targets.RemoveAll(t => !_series.Any(s => s.D.Target == t));
            foreach (var t in _styles.Keys.Except(_targets).ToList()) _styles.Remove(t);
        }

        void Changed(bool any)
        {
            if (!any) return;
            _legend.BeginUpdate();
            _legend.Nodes.Clear();
            foreach (var t in _targets)
            {
                var tn = _legend.Nodes.Add(t);
                tn.Tag = t;
                foreach (var s in _series.Where(x => x.D.Target == t))
                    tn.Nodes.Add(new TreeNode(s.D.Name ?? s.D.Id) { Tag = s.D, ForeColor = s.St.LineColor, ToolTipText = s.D.ElementId });
            }
            _legend.ExpandAll();
            _legend.EndUpdate();
            Invalidate();
            TsPlotItemsChange?.Invoke(this, EventArgs.Empty);
        }

        void ShowMenu(TreeNode node, Point at)
        {
            _legend.SelectedNode = node;
            _menu.Items.Clear();
            var t = node.Tag as string;
            if (t != null)
            {
                _menu.Items.Add("Add selected items", null, (s, e) => OnAddItem?.Invoke(this, t));
                var grid = (ToolStripMenuItem)_menu.Items.Add("Show grid", null, (s, e) => { Style(t).ShowGrid ^= true; Invalidate(); });
                grid.Checked = Style(t).ShowGrid;
            }
            else
            {
                var id = ((TimeSeriesDataEx)node.Tag).Id;
                _menu.Items.Add("Remove", null, (s, e) => RemoveTs(id));
            }
            _menu.Show(_legend, at);
        }

        // Indices of the drawable points of a series: numbers that are not the series' null value.
        static IEnumerable<int> Valid(TimeSeriesData d)
        {
            var n = d.XValues == null || d.YValues == null ? 0 : Math.Min(d.XValues.Length, d.YValues.Length);
            for (int i = 0; i < n; i++)
            {
                double x = d.XValues[i], y = d.YValues[i];
                if (!double.IsNaN(x) && !double.IsNaN(y) && !double.IsInfinity(y) && y != d.NullValue) yield return i;
            }
        }

        static double Nice(double raw)
        {
            double m = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / m;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * m;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            var g = pe.Graphics;
            var area = new Rectangle(0, 0, ClientSize.Width - _legend.Width, ClientSize.Height);
            var xs = _series.SelectMany(s => Valid(s.D).Select(i => s.D.XValues[i])).ToList();
            if (_targets.Count == 0 || xs.Count == 0)
            {
                g.DrawString("Drop result files here", Font, Brushes.Gray, 10, 10);
                return;
            }
            double x0 = xs.Min(), x1 = xs.Max();
            if (x1 <= x0) x1 = x0 + 1;
            var h = area.Height / _targets.Count;
            for (int i = 0; i < _targets.Count; i++)
                DrawPane(g, new Rectangle(area.X, area.Y + i * h, area.Width, h), _targets[i], x0, x1);
        }

        void DrawPane(Graphics g, Rectangle r, string target, double x0, double x1)
        {
            var st = Style(target);
            var ser = _series.Where(s => s.D.Target == target).ToList();
            var hasRight = ser.Any(s => s.St.YAxis == 1);
            var p = Rectangle.FromLTRB(r.Left + 60, r.Top + 20, r.Right - (hasRight ? 60 : 15), r.Bottom - 25);
            if (p.Width < 10 || p.Height < 10) return;
            var title = st.Title ?? target;
            g.DrawString(title, Font, Brushes.Black, p.Left + (p.Width - g.MeasureString(title, Font).Width) / 2, r.Top + 3);
            g.DrawRectangle(Pens.Gray, p);
            Func<double, float> X = x => p.Left + (float)((x - x0) / (x1 - x0) * p.Width);
            using (var grid = new Pen(Color.Gainsboro) { DashStyle = DashStyle.Dot })
            {
                var fmt = x1 - x0 > 2 ? "yyyy-MM-dd" : "MM-dd HH:mm";
                for (int k = 0; k <= 4; k++)
                {
                    float px = p.Left + p.Width * k / 4f;
                    if (st.ShowGrid && k > 0 && k < 4) g.DrawLine(grid, px, p.Top, px, p.Bottom);
                    var s = DateTime.FromOADate(x0 + (x1 - x0) * k / 4).ToString(fmt);
                    g.DrawString(s, Font, Brushes.Black, px - g.MeasureString(s, Font).Width / 2, p.Bottom + 3);
                }
                var gridDone = false;
                for (int a = 0; a < 2; a++)
                {
                    var sa = ser.Where(s => (s.St.YAxis == 1 ? 1 : 0) == a).ToList();
                    if (sa.Count == 0) continue;
                    var ys = sa.SelectMany(s => Valid(s.D).Select(i => s.D.YValues[i])).DefaultIfEmpty(0).ToList();
                    double y0 = ys.Min(), y1 = ys.Max();
                    if (y1 <= y0) { y0 -= 1; y1 += 1; }
                    var step = Nice((y1 - y0) / 5);
                    y0 = Math.Floor(y0 / step) * step;
                    y1 = Math.Ceiling(y1 / step) * step;
                    Func<double, float> Y = y => p.Bottom - (float)((y - y0) / (y1 - y0) * p.Height);
                    for (double y = y0; y <= y1 + step / 2; y += step)
                    {
                        float py = Y(y);
                        if (st.ShowGrid && !gridDone) g.DrawLine(grid, p.Left, py, p.Right, py);
                        var s = y.ToString("g4");
                        var w = g.MeasureString(s, Font);
                        g.DrawString(s, Font, Brushes.Black, a == 0 ? p.Left - w.Width - 2 : p.Right + 2, py - w.Height / 2);
                    }
                    gridDone = true;
                    var axisTitle = (a == 0 ? st.YAxisTitle : st.Y2AxisTitle) ?? string.Join(", ", sa.Select(s => s.D.Unit).Distinct());
                    g.DrawString(axisTitle, Font, Brushes.DimGray, a == 0 ? r.Left + 2 : r.Right - g.MeasureString(axisTitle, Font).Width - 2, r.Top + 3);
                    g.SetClip(p);
                    foreach (var s in sa)
                        using (var pen = new Pen(s.St.LineColor, 1.5f))
                        {
                            // Consecutive valid points form one polyline; a gap (NaN or null value) starts a new one.
                            var seg = new List<PointF>();
                            int last = -2;
                            foreach (var i in Valid(s.D).Concat(new[] { int.MaxValue }))
                            {
                                if (i != last + 1) { Flush(g, pen, seg); seg.Clear(); }
                                if (i != int.MaxValue) seg.Add(new PointF(X(s.D.XValues[i]), Y(s.D.YValues[i])));
                                last = i;
                            }
                        }
                    g.ResetClip();
                }
            }
            if (_cursor.HasValue)
            {
                var c = _cursor.Value.ToOADate();
                if (c >= x0 && c <= x1) g.DrawLine(Pens.Red, X(c), p.Top, X(c), p.Bottom);
            }
        }

        static void Flush(Graphics g, Pen pen, List<PointF> seg)
        {
            if (seg.Count > 1) g.DrawLines(pen, seg.ToArray());
            else if (seg.Count == 1) g.DrawLine(pen, seg[0].X - 1, seg[0].Y, seg[0].X + 1, seg[0].Y);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _menu.Dispose();
            base.Dispose(disposing);
        }
    }
}
