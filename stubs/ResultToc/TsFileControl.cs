// Stand-in for the ResultPresenter result-TOC control library: the result tree (folders, files, item sets
// and their elements) with its context menu, drag and drop, and the selection it answers from.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using LANNOLOR.Services;

namespace LANNOLOR.ResultPresenter.ResultTocControl
{
    // Tree node tags: TsFolderNode / TsFileNode (the model), TsItemSet (item set), string (element id).
    public class TsTocTree : TreeView
    {
        TsTocRootNode _root = new TsTocRootNode();
        TreeNode _dragNode;
        internal bool Locked;

        public TsTocTree() { CheckBoxes = true; AllowDrop = true; HideSelection = false; }

        public event EventHandler<TsFileTreeNodeEventArgs> TsFileTreeNodeChanging;

        static IDiscreteService<IResultDataset, string> Data => ServiceLocator.Get<IDiscreteService<IResultDataset, string>>("ResultDataService.TsContainerService");

        public TsFileNode AddFile(string path, TsTocBaseNode parent, bool select, TsFileProperties props)
        {
            var old = _root.GetAllTsFileNodes().FirstOrDefault(f => Same(f, path));
            if (old != null) return old;
            var node = new TsFileNode(path, props ?? Data.Get(path).CreateFileProperties());
            (parent ?? _root).Add(node);
            var tn = Build(node, parent == null ? Nodes : All(Nodes).First(t => t.Tag == parent).Nodes);
            if (select) { SelectedNode = tn; tn.Expand(); }
            return node;
        }

        public TsTocRootNode ExportData() => _root;

        public void LoadTsTree(TsTocRootNode root)
        {
            Nodes.Clear();
            _root = root ?? new TsTocRootNode();
            BeginUpdate();
            foreach (var c in _root.Childs) Build(c, Nodes);
            EndUpdate();
        }

        public void RemoveAll() { Nodes.Clear(); _root = new TsTocRootNode(); }

        TreeNode Build(TsTocBaseNode n, TreeNodeCollection into)
        {
            var tn = into.Add(n.Name);
            tn.Tag = n;
            if (n is TsFileNode) Fill(tn, null);
            else foreach (var c in n.Childs) Build(c, tn.Nodes);
            return tn;
        }

        // (Re)builds a file node's item sets and elements; a file that cannot be read stays greyed and invalid.
        void Fill(TreeNode tn, TsFileProperties old)
        {
            var f = (TsFileNode)tn.Tag;
            IResultDataset ds = null;
            try { ds = Data.Get(f.FilePath); } catch (Exception) { }
            tn.Nodes.Clear();
            f.Valid = ds != null;
            tn.ForeColor = f.Valid ? Color.Empty : SystemColors.GrayText;
            if (ds == null) return;
            if (f.FileProperties == null)
            {
                var p = f.FileProperties = ds.CreateFileProperties();
                if (old != null)
                {
                    p.SourceId = old.SourceId;
                    foreach (var kv in old.DataTypesContained.Where(kv => p.DataTypesContained.ContainsKey(kv.Key))) p.DataTypesContained[kv.Key] = kv.Value;
                }
            }
            foreach (var set in ds.ItemSets)
            {
                bool on;
                if (!f.FileProperties.DataTypesContained.TryGetValue(set, out on)) f.FileProperties.DataTypesContained[set] = on = true;
                var sn = new TreeNode(set.ToString()) { Tag = set, Checked = on };
                foreach (var id in ds.GetElementIds(set.NetType)) sn.Nodes.Add(id).Tag = id;
                tn.Nodes.Add(sn);
            }
        }

        void Raise(TsNodeAction action, TsFileProperties p) { if (p != null) TsFileTreeNodeChanging?.Invoke(this, new TsFileTreeNodeEventArgs(action, p)); }

        static IEnumerable<TreeNode> All(TreeNodeCollection c) => c.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        static TsFileNode FileOf(TreeNode n) { while (n != null && !(n.Tag is TsFileNode)) n = n.Parent; return n?.Tag as TsFileNode; }
        static bool Same(TsFileNode f, string path) => f != null && string.Equals(Path.GetFullPath(f.FilePath), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);
        TsTocBaseNode ParentModel(TreeNode tn) => tn.Parent?.Tag as TsTocBaseNode ?? _root;

        internal void RemoveNode(TreeNode tn)
        {
            var n = (TsTocBaseNode)tn.Tag;
            foreach (var f in new[] { n }.Concat(n.Descendants()).OfType<TsFileNode>()) Raise(TsNodeAction.Remove, f.FileProperties);
            ParentModel(tn).Childs.Remove(n);
            tn.Remove();
        }

        internal void ReloadFile(TreeNode tn)
        {
            var f = (TsFileNode)tn.Tag;
            (Data as TsContainerService)?.Reload(f.FilePath);
            var old = f.FileProperties;
            f.FileProperties = null;
            Fill(tn, old);
            Raise(TsNodeAction.Reload, f.FileProperties);
        }

        internal void NewFolder(string name)
        {
            var parent = SelectedNode?.Tag is TsFolderNode ? SelectedNode : null;
            var f = new TsFolderNode(name);
            ((TsTocBaseNode)parent?.Tag ?? _root).Add(f);
            Build(f, parent?.Nodes ?? Nodes);
        }

        internal int FolderCount => _root.Descendants().OfType<TsFolderNode>().Count();

        // Checked elements (of checked item sets); without any, the selected element or item set.
        internal IList<TsDataId> SelectedIds(TsFileProperties file)
        {
            var els = All(Nodes).Where(n => n.Checked && n.Tag is string && n.Parent.Checked).ToList();
            if (els.Count == 0 && SelectedNode != null)
                els = SelectedNode.Tag is TsItemSet ? SelectedNode.Nodes.Cast<TreeNode>().ToList() : SelectedNode.Tag is string ? new List<TreeNode> { SelectedNode } : els;
            return els.Where(n => file == null || Same(FileOf(n), file.FilePath)).SelectMany(el =>
            {
                var path = FileOf(el).FilePath;
                var set = (TsItemSet)el.Parent.Tag;
                var id = (string)el.Tag;
                var ch = Data.Get(path).GetChainages(id);
                return ch.Count == 0 ? new[] { new TsDataId(path, set, id, double.NaN) } : ch.Select(c => new TsDataId(path, set, id, c));
            }).ToList();
        }

        // The selected item set (or that of the selected element, or the first checked one of the selected file).
        internal ResultMapLayer SelectedLayer(TsFileProperties file)
        {
            var n = SelectedNode;
            if (n?.Tag is string) n = n.Parent;
            if (file != null && !Same(FileOf(n), file.FilePath)) n = All(Nodes).FirstOrDefault(t => t.Tag is TsFileNode && Same((TsFileNode)t.Tag, file.FilePath));
            if (n?.Tag is TsFileNode) n = n.Nodes.Cast<TreeNode>().FirstOrDefault(t => t.Checked);
            if (!(n?.Tag is TsItemSet)) return null;
            var p = FileOf(n).FileProperties;
            return new ResultMapLayer { File = p, Type = (TsItemSet)n.Tag, Mode = LayerDataMode.DynamicData, SourceId = p.SourceId };
        }

        internal void CheckElements(SelectionData sel)
        {
            foreach (var el in All(Nodes).Where(n => n.Tag is string))
            {
                IList<string> ids;
                el.Checked = sel.Data.TryGetValue(((TsItemSet)el.Parent.Tag).NetType, out ids) && ids != null && ids.Contains((string)el.Tag);
            }
        }

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            if (e.Node.Tag is TsTocBaseNode || Locked && e.Node.Tag is TsItemSet) e.Cancel = true;
            base.OnBeforeCheck(e);
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            var set = e.Node.Tag as TsItemSet;
            if (set == null) return;
            var p = FileOf(e.Node).FileProperties;
            p.DataTypesContained[set] = e.Node.Checked;
            Raise(TsNodeAction.Update, p);
        }

        // A right press selects the node under it before the context menu opens.
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && GetNodeAt(e.Location) != null) SelectedNode = GetNodeAt(e.Location);
            base.OnMouseDown(e);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right) SelectedNode = e.Node;
            base.OnNodeMouseClick(e);
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            var tn = (TreeNode)e.Item;
            var f = tn.Tag as TsFileNode;
            if (f?.FileProperties == null) return;
            var data = new DataObject();
            data.SetData(typeof(TsFileProperties), f.FileProperties);
            SelectedNode = _dragNode = tn;
            DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
            _dragNode = null;
        }

        TreeNode DropTarget(DragEventArgs e) => GetNodeAt(PointToClient(new Point(e.X, e.Y)));

        protected override void OnDragOver(DragEventArgs e)
        {
            var t = DropTarget(e);
            e.Effect = _dragNode != null && (t == null || t.Tag is TsFolderNode) && t != _dragNode.Parent ? DragDropEffects.Move : DragDropEffects.None;
            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            if (e.Effect != DragDropEffects.Move || _dragNode == null) return;
            var t = DropTarget(e);
            var n = (TsTocBaseNode)_dragNode.Tag;
            ParentModel(_dragNode).Childs.Remove(n);
            ((TsTocBaseNode)t?.Tag ?? _root).Add(n);
            _dragNode.Remove();
            (t?.Nodes ?? Nodes).Add(_dragNode);
        }
    }

    public class TsFileControl : UserControl
    {
        string _selectionId;

        public TsFileControl()
        {
            Controls.Add(TsTocTree);
            var m = new ContextMenuStrip();
            var sel = new ToolStripMenuItem("Selections");
            var s = SelectionService.Instance;
            ToolStripItem Add(ToolStripItemCollection to, string text, Action a) => to.Add(text, null, (o, e) => a());
            var plot = Add(m.Items, "Plot time series", () => Plot(TsTocTree.SelectedIds(null)));
            var map = Add(m.Items, "Show on result map", () => NewResultMap?.Invoke(this, new NewResultMapArgs(new[] { TsTocTree.SelectedLayer(null) })));
            var pick = Add(m.Items, "Pick elements from map", () =>
            {
                var l = TsTocTree.SelectedLayer(null);
                PickTsIdFromMap?.Invoke(this, new PickTsIdFromMapArg(l.File, l.Type, ids => { Plot(ids); return true; }));
            });
            m.Items.Add(new ToolStripSeparator());
            var remove = Add(m.Items, "Remove", () => TsTocTree.RemoveNode(TsTocTree.SelectedNode));
            var reload = Add(m.Items, "Reload file", () => TsTocTree.ReloadFile(TsTocTree.SelectedNode));
            Add(m.Items, "New folder", () =>
            {
                var name = Ask("New folder", "Folder " + (TsTocTree.FolderCount + 1), null);
                if (!string.IsNullOrWhiteSpace(name)) TsTocTree.NewFolder(name);
            });
            m.Items.Add(sel);
            Add(sel.DropDownItems, "Saved selections...", () => _selectionId = Ask("Saved selections", null, s.RequestSelectionIDs()) ?? _selectionId);
            var useSaved = Add(sel.DropDownItems, "Select elements of saved selection", () => TsTocTree.CheckElements(s.RequestSelection(_selectionId)));
            Add(sel.DropDownItems, "Select elements of the map's selection", () => TsTocTree.CheckElements(s.RequestSelection(null)));
            var show = Add(sel.DropDownItems, "Show selection on map", () => s.RequestShowSelection(s.RequestSelection(_selectionId)));
            m.Opening += (o, e) =>
            {
                var t = TsTocTree.SelectedNode?.Tag;
                plot.Enabled = TsTocTree.SelectedIds(null).Count > 0;
                map.Enabled = pick.Enabled = TsTocTree.SelectedLayer(null) != null;
                remove.Enabled = t is TsTocBaseNode && !AnimationLock;
                reload.Enabled = t is TsFileNode && !AnimationLock;
                useSaved.Enabled = show.Enabled = _selectionId != null;
                useSaved.Text = "Select elements of saved selection " + _selectionId;
            };
            TsTocTree.ContextMenuStrip = m;
            TsTocTree.NodeMouseDoubleClick += (o, e) => { if (e.Node.Tag is string) Plot(TsTocTree.SelectedIds(null)); };
        }

        public TsTocTree TsTocTree { get; } = new TsTocTree { Dock = DockStyle.Fill };
        public event EventHandler<NewTsPlotArgs> NewTsPlot;
        public event EventHandler<PickTsIdFromMapArg> PickTsIdFromMap;
        public event EventHandler<NewResultMapArgs> NewResultMap;

        // While true, the tree refuses changes that would reach the open views (remove, reload, item-set checks).
        public bool AnimationLock { get { return TsTocTree.Locked; } set { TsTocTree.Locked = value; } }

        public IList<TsDataId> GetNewItems2AddTsPlot(TsFileProperties file) => TsTocTree.SelectedIds(file);

        public IList<ResultMapLayer> GetNewLayers2AddResultMap(TsFileProperties file)
        {
            var l = TsTocTree.SelectedLayer(file);
            return l == null ? new List<ResultMapLayer>() : new List<ResultMapLayer> { l };
        }

        void Plot(IList<TsDataId> ids) { if (ids.Count > 0) NewTsPlot?.Invoke(this, new NewTsPlotArgs(ids)); }

        // A tiny input dialog: a text box, or a list to pick from when choices are given; null when cancelled.
        static string Ask(string title, string text, IList<string> choices)
        {
            using (var f = new Form { Text = title, Width = 300, Height = choices == null ? 110 : 300, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent })
            {
                var list = new ListBox { Dock = DockStyle.Fill };
                Control input = choices == null ? new TextBox { Text = text, Dock = DockStyle.Top } : (Control)list;
                if (choices != null) list.Items.AddRange(choices.ToArray<object>());
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                f.Controls.Add(input);
                f.Controls.Add(ok);
                f.AcceptButton = ok;
                return f.ShowDialog() != DialogResult.OK ? null : choices == null ? input.Text : list.SelectedItem as string;
            }
        }
    }
}
