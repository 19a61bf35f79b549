// Stand-in for the ThinkGeo-based result map view (the GIS renderer is not rebuilt): a GDI+ view of the result
// files' networks, scaled to fit (nodes as circles, links as lines between their nodes split at their chainage
// points). A dynamic layer colours and sizes each element by the item's value at the current time step on the
// symbology's colour ramp over the item's range (grey where the file has the delete value) and labels the values;
// a static layer draws the network in its style colour and labels the ids. Background images lie under the
// result layers. Double-click plots an element of the top result layer; ActivateIdSelector picks elements.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
using LANNOLOR.Chart.Map.ResultMapWithToc;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.MapSuite.DesktopEdition;
using LANNOLOR.MapSuite.UserControls.Symbology;
using LANNOLOR.MapSuite.UserControls.Symbology.MockupData;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Services;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    public class ResultMapView : UserControl
    {
        const string ServiceKey = "ResultDataService.TsContainerService";
        internal readonly List<IStyleAppearance> Layers = new List<IStyleAppearance>(); // top layer first
        RectangleF _world;
        int _step0;
        DateTime? _time;
        string _published = "";
        AsyncDrawingMap _map;
        string _pickFile;
        TsItemSet _pickSet;
        Func<IList<TsDataId>, bool> _pickCallback;
        readonly List<TsDataId> _picked = new List<TsDataId>();

        public ResultMapView()
        {
            BackColor = Color.White;
            DoubleBuffered = true;
            AllowDrop = true;
            BackLayersMng = new BackLayersManager(this);
        }

        public event EventHandler<EventArgs<TsDataId>> DisplayTsData;
        public event EventHandler AnimationTargetChanged;
        public event DragEventHandler OnDroppedObject;
        internal event EventHandler LayersChanged;

        public BackLayersManager BackLayersMng { get; }
        public AsyncDrawingMap MapControl => _map ?? (_map = new AsyncDrawingMap(s => ShowStep(s)));
        public bool HasDynamic => Results.Any(r => r.Mode != LayerDataMode.StaticData);
        public bool StartAsynAnimation() => HasDynamic;
        public bool HasResultLayer(string filePath, NetElementType type) => Results.Any(r => SamePath(r.FilePath, filePath) && r.ItemSet.NetType == type);

        internal IEnumerable<ResultLayer> Results => Layers.OfType<ResultStyleAppearance>().Select(a => a.GetResultLayer());
        static bool SamePath(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        internal static bool Matches(ResultLayer l, TsFileProperties f) =>
            !string.IsNullOrEmpty(l.SourceFileId) && string.Equals(l.SourceFileId, f.SourceId, StringComparison.OrdinalIgnoreCase) || SamePath(l.FilePath, f.FilePath);
        static IDiscreteService<IResultDataset, string> Service => ServiceLocator.Get<IDiscreteService<IResultDataset, string>>(ServiceKey);

        public void ReloadTsFiles(IEnumerable<TsFileProperties> files)
        {
            foreach (var f in files)
            {
                (Service as TsContainerService)?.Reload(f.FilePath);
                foreach (var l in Results.Where(r => Matches(r, f))) { l.FilePath = f.FilePath; l.Data = null; }
            }
            _published = null;
            LayersUpdated();
        }

        internal void AddLayer(IStyleAppearance a, int index)
        {
            Layers.Insert(Math.Max(0, Math.Min(index, Layers.Count)), a);
            LayersUpdated();
        }

        internal void AddBackground(BackLayerAppearance a, int position)
        {
            int top = Layers.FindIndex(x => x is BackLayerAppearance);
            AddLayer(a, top < 0 ? Layers.Count : Math.Min(top + Math.Max(position, 1) - 1, Layers.Count));
        }

        internal void SetLayers(IEnumerable<IStyleAppearance> layers)
        {
            var list = layers.ToList();
            Layers.Clear();
            Layers.AddRange(list);
            LayersUpdated();
        }

        internal int RemoveLayers(Predicate<IStyleAppearance> match)
        {
            Layers.RemoveAll(match);
            LayersUpdated();
            return Results.Count();
        }

        internal void Clear()
        {
            _pickSet = null;
            _step0 = 0;
            _time = null;
            Cursor = Cursors.Default;
            SetLayers(new IStyleAppearance[0]);
        }

        // After a change of the layers: load new data, refit, and publish the dynamic layers' time axes when they changed.
        void LayersUpdated()
        {
            foreach (var l in Results.Where(r => r.Data == null)) LoadData(l);
            var pts = Results.Select(r => r.Data).Distinct().SelectMany(d => d.GetElementIds(NetElementType.Node).Select(d.GetNodeLocation)).ToList();
            _world = pts.Count == 0 ? RectangleF.Empty : RectangleF.FromLTRB(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Max(p => p.X), pts.Max(p => p.Y));
            var files = Results.Where(r => r.Mode != LayerDataMode.StaticData).Select(r => r.FilePath).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (_published != string.Join("\n", files))
            {
                _published = string.Join("\n", files);
                AnimateService.Instance.OnUpdateAxes(files.ToDictionary(f => f, f => new TsTimeAxis { Service.Get(f).DateTimes.ToList() }), GetHashCode());
                if (files.Count > 0) AnimationTargetChanged?.Invoke(this, System.EventArgs.Empty);
            }
            LayersChanged?.Invoke(this, System.EventArgs.Empty);
            Invalidate();
        }

        // The layer's dataset and its value range over all elements and steps.
        void LoadData(ResultLayer l)
        {
            var ds = l.Data = Service.Get(l.FilePath);
            double del = ds.GetDeleteValue();
            var values = ds.GetElementIds(l.ItemSet.NetType)
                .SelectMany(id => (l.ItemSet.NetType == NetElementType.Node ? new[] { double.NaN } : ds.GetChainages(id))
                .SelectMany(c => Enumerable.Range(0, ds.DateTimes.Count).Select(s => ds.GetValue(l.ItemSet, id, c, s))))
                .Where(v => v != del).DefaultIfEmpty(0).ToList();
            l.Min = values.Min();
            l.Max = values.Max();
        }

        // Moves to a 0-based step of the animation axes; each file shows its last step at or before that step's time.
        internal void ShowStep(int step0, AnimationTimeAxes axes = null)
        {
            axes = axes ?? AnimateService.Instance.CurrentAnimateInfo?.Axes;
            _step0 = Math.Max(step0, 0);
            _time = axes != null && _step0 < axes.StepsCount ? axes.GetBaseStepDatetime(_step0 + 1) : (DateTime?)null;
            Invalidate();
        }

        int StepOf(IResultDataset ds)
        {
            var t = ds.DateTimes;
            if (_time == null) return Math.Min(_step0, Math.Max(t.Count - 1, 0));
            int i = 0;
            while (i + 1 < t.Count && t[i + 1] <= _time.Value) i++;
            return i;
        }

        PointF ToScreen(PointF p)
        {
            const float m = 24;
            float w = Math.Max(_world.Width, 1), h = Math.Max(_world.Height, 1);
            float s = Math.Max(Math.Min((ClientSize.Width - 2 * m) / w, (ClientSize.Height - 2 * m) / h), 1e-6f);
            return new PointF((ClientSize.Width - w * s) / 2 + (p.X - _world.X) * s, ClientSize.Height - (ClientSize.Height - h * s) / 2 - (p.Y - _world.Y) * s);
        }

        static PointF Lerp(PointF a, PointF b, double t) => new PointF((float)(a.X + (b.X - a.X) * t), (float)(a.Y + (b.Y - a.Y) * t));

        // Drawn parts on screen: a node is a point (A == B); a link is one segment per chainage point, split
        // halfway between neighbouring points.
        IEnumerable<(string Id, double Chainage, bool First, PointF A, PointF B)> Parts(IResultDataset ds, NetElementType type)
        {
            foreach (var id in ds.GetElementIds(type))
            {
                if (type == NetElementType.Node)
                {
                    var p = ToScreen(ds.GetNodeLocation(id));
                    yield return (id, double.NaN, true, p, p);
                    continue;
                }
                var n = ds.GetLinkNodes(id);
                PointF f = ToScreen(ds.GetNodeLocation(n[0])), t = ToScreen(ds.GetNodeLocation(n[1]));
                var cs = ds.GetChainages(id);
                double c0 = cs[0], len = cs[cs.Count - 1] - c0;
                for (int k = 0; k < cs.Count; k++)
                    yield return (id, cs[k], k == 0, Lerp(f, t, k == 0 ? 0 : ((cs[k - 1] + cs[k]) / 2 - c0) / len),
                        Lerp(f, t, k == cs.Count - 1 ? 1 : ((cs[k] + cs[k + 1]) / 2 - c0) / len));
            }
        }

        static double Dist(Point p, PointF a, PointF b)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            float t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2));
            float x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }

        // The element under the point (within 8 px); a link gives the id at its first chainage point.
        TsDataId HitTest(IResultDataset ds, string file, TsItemSet set, Point pt)
        {
            var hit = Parts(ds, set.NetType).Select(p => (p.Id, d: Dist(pt, p.A, p.B))).Where(x => x.d <= 8).OrderBy(x => x.d).FirstOrDefault();
            if (hit.Id == null) return null;
            return new TsDataId(file, set, hit.Id, set.NetType == NetElementType.Node ? double.NaN : ds.GetChainages(hit.Id)[0]);
        }

        static Color Ramp(MapSuiteSymbologyBase sym, double t)
        {
            var r = sym?.GraduatedColorRamp;
            Color f = r?.ColorRamp.FromColor ?? Color.Blue, to = r?.ColorRamp.ToColor ?? Color.Red;
            if (r != null && r.Invert) { var x = f; f = to; to = x; }
            int L(int a, int b) => (int)Math.Round(a + (b - a) * t);
            return Color.FromArgb(L(f.R, to.R), L(f.G, to.G), L(f.B, to.B));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var b in Layers.OfType<BackLayerAppearance>().Reverse().Where(b => b.Visible && b.GetBackGroudLayer().Picture != null))
            {
                var img = b.DataSource as ImageLayerSymbologyData;
                if (img != null && !img.UseWorldFile && img.UpperRightX > img.LowerLeftX && img.UpperRightY > img.LowerLeftY)
                {
                    PointF ll = ToScreen(new PointF((float)img.LowerLeftX, (float)img.LowerLeftY)), ur = ToScreen(new PointF((float)img.UpperRightX, (float)img.UpperRightY));
                    g.DrawImage(b.GetBackGroudLayer().Picture, RectangleF.FromLTRB(ll.X, ur.Y, ur.X, ll.Y));
                }
                else g.DrawImage(b.GetBackGroudLayer().Picture, ClientRectangle);
            }
            foreach (var a in Layers.OfType<ResultStyleAppearance>().Reverse().Where(a => a.Visible))
                DrawLayer(g, a);
            if (_pickSet == null) return;
            using (var pen = new Pen(Color.FromArgb(170, Color.Orange), 8))
                foreach (var p in Parts(Service.Get(_pickFile), _pickSet.NetType).Where(p => _picked.Any(i => i.ElementId == p.Id)))
                    if (p.A == p.B) g.DrawEllipse(pen, p.A.X - 10, p.A.Y - 10, 20, 20); else g.DrawLine(pen, p.A, p.B);
            g.DrawString(string.Format("Pick {0}: {1} picked. Click elements, Enter or right-click to finish, Esc to cancel.", _pickSet, _picked.Count), Font, Brushes.Black, 4, 4);
        }

        void DrawLayer(Graphics g, ResultStyleAppearance a)
        {
            var l = a.GetResultLayer();
            var ds = l.Data;
            var sym = a.MapSuiteSymbology as MapSuiteSymbologyBase;
            bool dyn = l.Mode != LayerDataMode.StaticData, node = l.ItemSet.NetType == NetElementType.Node;
            var range = node ? (sym as MapSuiteSymbologyPoint)?.GraduatedSizeRange : (sym as MapSuiteSymbologyLine)?.GraduatedThicknessRange;
            int step = StepOf(ds);
            double del = ds.GetDeleteValue();
            using (var font = new Font(Font.FontFamily, sym?.FontSize ?? 8))
            using (var brush = new SolidBrush(sym?.FontColor ?? Color.Black))
                foreach (var p in Parts(ds, l.ItemSet.NetType))
                {
                    double v = dyn ? ds.GetValue(l.ItemSet, p.Id, p.Chainage, step) : del;
                    bool ok = v != del;
                    double t = ok && l.Max > l.Min ? (v - l.Min) / (l.Max - l.Min) : 0;
                    var c = !dyn ? (node ? a.Color : a.LineColor) : ok ? Ramp(sym, t) : Color.Gray;
                    float size = range == null || !dyn ? (node ? a.Size : a.Width) : (float)(range.SizeFrom + (range.SizeTo - range.SizeFrom) * t);
                    if (sym == null || sym.ShowSymbol)
                    {
                        if (node) using (var b = new SolidBrush(c)) g.FillEllipse(b, p.A.X - size / 2, p.A.Y - size / 2, size, size);
                        else using (var pen = new Pen(c, size) { DashStyle = a.DashStyle }) g.DrawLine(pen, p.A, p.B);
                    }
                    if (sym == null || !sym.LabelVisible || !(dyn && sym.LabelField != "Id" || p.First)) continue;
                    var text = dyn && sym.LabelField != "Id" ? (ok ? v.ToString("0.###") : "-") : p.Id;
                    g.DrawString(text, font, brush, (p.A.X + p.B.X) / 2 + size / 2 + 2, (p.A.Y + p.B.Y) / 2 + 2);
                }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var top = Layers.OfType<ResultStyleAppearance>().FirstOrDefault(a => a.Visible)?.GetResultLayer();
            var id = _pickSet != null || top == null ? null : HitTest(top.Data, top.FilePath, top.ItemSet, e.Location);
            if (id != null) DisplayTsData?.Invoke(this, new EventArgs<TsDataId>(id));
        }

        public void ActivateIdSelector(string filePath, TsItemSet itemSet, Func<IList<TsDataId>, bool> callback)
        {
            _pickFile = filePath;
            _pickSet = itemSet;
            _pickCallback = callback;
            _picked.Clear();
            Cursor = Cursors.Cross;
            Focus();
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Focus();
            if (_pickSet == null) return;
            if (e.Button == MouseButtons.Right) { EndPick(true); return; }
            var id = HitTest(Service.Get(_pickFile), _pickFile, _pickSet, e.Location);
            if (id == null) return;
            int old = _picked.FindIndex(p => p.ElementId == id.ElementId);
            if (old >= 0) _picked.RemoveAt(old); else _picked.Add(id);
            Invalidate();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (_pickSet == null || keyData != Keys.Enter && keyData != Keys.Escape) return base.ProcessCmdKey(ref msg, keyData);
            EndPick(keyData == Keys.Enter);
            return true;
        }

        void EndPick(bool finish)
        {
            var callback = _pickCallback;
            var ids = _picked.ToList();
            _pickSet = null;
            _picked.Clear();
            Cursor = Cursors.Default;
            Invalidate();
            if (finish) callback(ids);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            e.Effect = DragDropEffects.Copy;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            OnDroppedObject?.Invoke(this, e);
        }
    }
}
