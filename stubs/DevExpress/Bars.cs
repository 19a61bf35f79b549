// Stand-in for DevExpress XtraBars / Ribbon / Repository bar items: bar items shown as ToolStrip items
// (one link per site they are added to), a ribbon page group that is a ToolStrip, and a track-bar editor.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using Microsoft.Practices.CompositeUI.UIElements;

namespace DevExpress.XtraBars
{
    public enum BarButtonStyle { Default, Check }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        /// <summary>
        /// Carries only the item; DevExpress's arguments also give the clicked Link.
        /// </summary>
        public BarItem Item { get; }
    }

    public class BarItemLink
    {
        internal ToolStripItem Item;
        ToolStripSeparator _sep;
        public bool BeginGroup
        {
            get { return _sep != null; }
            set
            {
                var strip = Item.Owner;
                // With the item not yet on a strip, setting true is dropped and the getter stays
                // false, whereas DevExpress keeps the value.
                if (value && _sep == null && strip != null)
                    strip.Items.Insert(strip.Items.IndexOf(Item), _sep = new ToolStripSeparator());
                else if (!value && _sep != null) { _sep.Dispose(); _sep = null; }
            }
        }
        internal void Remove() { BeginGroup = false; Item.Dispose(); }
    }

    public abstract class BarItem
    {
        string _caption, _hint;
        bool _enabled = true;
        public List<BarItemLink> Links { get; } = new List<BarItemLink>();
        public object Tag { get; set; }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public string Caption { get { return _caption; } set { _caption = value; Update(); } }
        public string Hint { get { return _hint; } set { _hint = value; Update(); } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; Update(); } }

        protected abstract ToolStripItem CreateItem();
        protected virtual void UpdateItem(ToolStripItem item) { item.Text = _caption; }

        protected void Update()
        {
            foreach (var l in Links) { UpdateItem(l.Item); l.Item.ToolTipText = _hint; l.Item.Enabled = _enabled; }
        }

        internal BarItemLink AddLink(ToolStrip strip)
        {
            var item = CreateItem();
            item.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
            strip.Items.Add(item);
            var link = new BarItemLink { Item = item };
            Links.Add(link);
            Update();
            return link;
        }

        internal void RemoveLinks(ToolStrip strip)
        {
            foreach (var l in Links.FindAll(l => l.Item.Owner == strip)) { l.Remove(); Links.Remove(l); }
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonStyle ButtonStyle { get; set; }
        protected override ToolStripItem CreateItem()
        {
            // ButtonStyle is read only when a link is made; later changes leave existing links
            // unchanged, unlike DevExpress.
            return new ToolStripButton { CheckOnClick = ButtonStyle == BarButtonStyle.Check, DisplayStyle = ToolStripItemDisplayStyle.Text };
        }
    }

    public class BarEditItem : BarItem
    {
        object _value;
        bool _setting;
        public RepositoryItem Edit { get; set; }
        public int Width { get; set; } = 100;
        public event EventHandler EditValueChanged;

        public object EditValue
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                _setting = true;
                Update();
                _setting = false;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override ToolStripItem CreateItem()
        {
            var rt = Edit as RepositoryItemTrackBar;
            // An editor other than a track bar becomes a label showing caption and value, unlike
            // DevExpress, which hosts that editor.
            if (rt == null) return new ToolStripLabel();
            var tb = new TrackBar { Minimum = rt.Minimum, Maximum = rt.Maximum, TickStyle = TickStyle.None, AutoSize = false, Height = 22 };
            tb.ValueChanged += (s, e) => { if (!_setting) EditValue = tb.Value; };
            return new ToolStripControlHost(tb) { AutoSize = false, Width = Width };
        }

        protected override void UpdateItem(ToolStripItem item)
        {
            var tb = (item as ToolStripControlHost)?.Control as TrackBar;
            if (tb == null) { item.Text = Caption + " " + _value; return; }
            if (_value is int) tb.Value = Math.Max(tb.Minimum, Math.Min(tb.Maximum, (int)_value));
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonPageGroup : ToolStrip, IUIElementAdapter
    {
        public RibbonPageGroup(string text)
        {
            Text = text;
            GripStyle = ToolStripGripStyle.Hidden;
            Items.Add(new ToolStripLabel(text) { ForeColor = System.Drawing.SystemColors.GrayText });
        }

        public object Add(object uiElement)
        {
            var bi = uiElement as BarItem;
            if (bi != null) bi.AddLink(this);
            else Items.Add((ToolStripItem)uiElement);
            return uiElement;
        }

        public void Remove(object uiElement)
        {
            var bi = uiElement as BarItem;
            if (bi != null) bi.RemoveLinks(this);
            else Items.Remove((ToolStripItem)uiElement);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem { }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 10;
    }
}
