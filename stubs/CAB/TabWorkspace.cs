// Stand-in for the Composite UI Application Block WinForms tab workspace: each smart part shown is a
// tab page titled from its TabSmartPartInfo; closing (by code, middle-click or the tab's "Close"
// menu) raises SmartPartClosing first and only removes the tab, the smart part stays in its work item.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace Microsoft.Practices.CompositeUI.WinForms
{
    public enum TabPosition { Beginning, End }

    public class TabSmartPartInfo : ISmartPartInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool ActivateTab { get; set; } = true;
        public TabPosition Position { get; set; } = TabPosition.End;
    }

    public class TabWorkspace : TabControl, IWorkspace
    {
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private TabPage _menuPage;

        public TabWorkspace()
        {
            ShowToolTips = true;
            _menu.Items.Add("Close", null, (s, e) => Close(Part(_menuPage)));
        }

        public event EventHandler<WorkspaceCancelEventArgs> SmartPartClosing;

        public ReadOnlyCollection<object> SmartParts =>
            new ReadOnlyCollection<object>(TabPages.Cast<TabPage>().Select(Part).Where(c => c != null).ToList<object>());

        public void Show(object smartPart)
        {
            var page = PageOf(smartPart);
            if (page == null)
            {
                var control = (Control)smartPart;
                var info = (smartPart as ISmartPartInfoProvider)?.GetSmartPartInfo(typeof(TabSmartPartInfo));
                var tab = info as TabSmartPartInfo;
                page = new TabPage(info?.Title ?? control.Name) { ToolTipText = info?.Description };
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
                if (tab?.Position == TabPosition.Beginning) TabPages.Insert(0, page);
                else TabPages.Add(page);
                if (tab != null && !tab.ActivateTab) return;
            }
            SelectedTab = page;
        }

        public void Close(object smartPart)
        {
            var page = PageOf(smartPart);
            if (page == null) return;
            var e = new WorkspaceCancelEventArgs(smartPart);
            SmartPartClosing?.Invoke(this, e);
            if (e.Cancel) return;
            page.Controls.Remove((Control)smartPart);
            TabPages.Remove(page);
            page.Dispose();
        }

        public void ApplySmartPartInfo(object smartPart, ISmartPartInfo smartPartInfo)
        {
            var page = PageOf(smartPart);
            if (page == null) return;
            page.Text = smartPartInfo.Title;
            page.ToolTipText = smartPartInfo.Description;
        }

        /// <summary>
        /// Closing a tab by middle-click or through the right-click Close menu is added by this
        /// stub; the CAB TabWorkspace has neither.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            for (int i = 0; i < TabCount; i++)
            {
                if (!GetTabRect(i).Contains(e.Location)) continue;
                if (e.Button == MouseButtons.Middle) Close(Part(TabPages[i]));
                else if (e.Button == MouseButtons.Right) { _menuPage = TabPages[i]; _menu.Show(this, e.Location); }
            }
        }

        private static Control Part(TabPage page) => page != null && page.Controls.Count > 0 ? page.Controls[0] : null;
        private TabPage PageOf(object smartPart) => smartPart == null ? null : TabPages.Cast<TabPage>().FirstOrDefault(p => Part(p) == smartPart);
    }
}
