// Stand-in for the result map with its table of contents: a checked layer list (check = visible) with an "Add"
// button beside the map view; it adds, removes, updates and restores the map's result layers and passes the
// animation steps on to the view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;

namespace LANNOLOR.Chart.Map.ResultMapWithToc
{
    public class ResultMapWithTocControl : UserControl
    {
        readonly CheckedListBox _toc = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
        bool _filling;

        public ResultMapWithTocControl()
        {
            MapView = new ResultMapView { Dock = DockStyle.Fill };
            var add = new Button { Text = "Add", Dock = DockStyle.Bottom };
            var panel = new Panel { Dock = DockStyle.Left, Width = 180 };
            panel.Controls.Add(_toc);
            panel.Controls.Add(add);
            Controls.Add(MapView);
            Controls.Add(panel);
            add.Click += (s, e) => OnAddItem?.Invoke(this, _toc.SelectedItem as IStyleAppearance);
            MapView.OnDroppedObject += (s, e) => OnDroppedObject?.Invoke(this, e);
            MapView.LayersChanged += (s, e) => FillToc();
            _toc.ItemCheck += (s, e) =>
            {
                if (_filling) return;
                ((IStyleAppearance)_toc.Items[e.Index]).Visible = e.NewValue == CheckState.Checked;
                MapView.Invalidate();
            };
            foreach (var c in new Control[] { this, _toc })
            {
                c.AllowDrop = true;
                c.DragEnter += (s, e) => e.Effect = DragDropEffects.Copy;
                c.DragDrop += (s, e) => OnDroppedObject?.Invoke(this, e);
            }
        }

        public event DragEventHandler OnDroppedObject;
        public event EventHandler<IStyleAppearance> OnAddItem;
        public ResultMapView MapView { get; }

        void FillToc()
        {
            _filling = true;
            _toc.Items.Clear();
            foreach (var a in MapView.Layers) _toc.Items.Add(a, a.Visible);
            _filling = false;
            _toc.Invalidate();
        }

        // Adds the file's item set as a layer at the given position (0 = top); the same layer is not added twice.
        public void DisplayResult(ResultMapLayer layer, int index)
        {
            var path = layer.File.FilePath;
            if (MapView.Results.Any(r => string.Equals(r.FilePath, path, StringComparison.OrdinalIgnoreCase) && r.ItemSet.Equals(layer.Type) && r.Mode == layer.Mode))
                return;
            var rl = new ResultLayer { ItemSet = layer.Type, SourceFileId = layer.SourceId ?? layer.File.SourceId, Mode = layer.Mode, FilePath = path };
            var a = new ResultStyleAppearance(rl);
            a.Title = string.Format("{0} - {1}{2}", a.Title, Path.GetFileName(path), layer.Mode == LayerDataMode.StaticData ? " (static)" : "");
            MapView.AddLayer(a, index);
        }

        public void HandleAnimateStateChange(AnimateState state)
        {
            if (state == AnimateState.AnimationStop) MapView.ShowStep(0);
        }

        public void UpdateAnimationResult(AnimateInfo info, bool redraw) => MapView.ShowStep(info.StepNo1 - 1, info.Axes);

        // Removes the file's result layers; returns the number of result layers left.
        public int UpdateTsFileRemoved(TsFileProperties file) =>
            MapView.RemoveLayers(a => a is ResultStyleAppearance r && ResultMapView.Matches(r.GetResultLayer(), file));

        // Removes the file's layers whose item set is now unchecked.
        public void UpdateTsFileProperties(TsFileProperties file) =>
            MapView.RemoveLayers(a => a is ResultStyleAppearance r && ResultMapView.Matches(r.GetResultLayer(), file)
                && file.DataTypesContained.TryGetValue(r.GetResultLayer().ItemSet, out var on) && !on);

        // Shows the saved layers in their saved order: result layers whose file is open (by source id or path) and
        // background layers; background layers already on the map and not in the list stay below them.
        public void RestoreResultLayers(IList<IStyleAppearance> savedLayers, IList<TsFileProperties> tsFiles)
        {
            var list = new List<IStyleAppearance>();
            foreach (var a in savedLayers)
            {
                var l = (a as ResultStyleAppearance)?.GetResultLayer();
                var f = l == null ? null : tsFiles.FirstOrDefault(t => ResultMapView.Matches(l, t));
                if (f != null) { l.FilePath = f.FilePath; l.Data = null; list.Add(a); }
                if (a is BackLayerAppearance) list.Add(a);
            }
            var backs = list.OfType<BackLayerAppearance>().Select(b => b.GetBackGroudLayer()).ToList();
            list.AddRange(MapView.Layers.OfType<BackLayerAppearance>().Where(b => !backs.Contains(b.GetBackGroudLayer())));
            MapView.SetLayers(list);
        }

        public void ClearAll() => MapView.Clear();

        public IEnumerable<IStyleAppearance> GetMapLayers() => MapView.Layers.ToList();
    }
}
