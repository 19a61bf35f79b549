/*
 * Passes selections among the result tree, the shell's map view and saved selections loaded from
 * model data, through SelectionService and the tree's Selections submenu. It also checks that the
 * service's requests give empty results or change nothing once the map view accessor or the data
 * table container is registered as null. Choose answers the list dialog that the submenu's first
 * item opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using Xunit;

namespace ResultView.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void SelectionsPassBetweenTreeMapAndModelData()
        {
            using (var host = new TestHost())
            {
                var svc = SelectionService.Instance;
                var map = host.Shell.MapView;
                host.Open(TestHost.DataPath("sample.res"));
                var tree = host.FileControl.TsTocTree;
                // The submenu's items are used by position. Item 0 chooses a saved selection, and
                // items 1 to 3 act as the comments beside their clicks say.
                var menu = tree.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Selections").DropDownItems;
                Assert.Empty(svc.RequestSelectionIDs()); // no model data open
                host.Shell.DataTables.Load(TestHost.DataPath("selections.txt"));
                Assert.Equal(new[] { "Upstream nodes", "Downstream pipe", "All links" }, Choose(menu[0], "Upstream nodes"));
                menu[3].PerformClick(); // show on map
                Assert.Equal(new[] { "N1", "N2" }, map.GetSelectedMuids("msm_Node"));
                menu[2].PerformClick(); // the map's selection into the tree
                Assert.Equal(new[] { "N1", "N2" }, Checked(tree.Nodes));
                Choose(menu[0], "All links");
                menu[1].PerformClick(); // the saved selection into the tree
                Assert.Equal(new[] { "L1", "L2" }, Checked(tree.Nodes));
                var other = new SelectionData(null);
                other.Data[NetElementType.Node] = new List<string> { "N3" };
                // L1 is selected first on the map, so the next call can be shown to clear it.
                map.SetSelectionMuids("msm_Link", new[] { "L1" });
                svc.RequestShowSelection(other); // tables it lacks are cleared too
                Assert.Equal(new[] { "N3" }, map.GetSelectedMuids("msm_Node"));
                Assert.Empty(map.GetSelectedMuids("msm_Link"));

                // Without the host's services the handlers return early.
                var saved = svc.RequestSelection("All links");
                var services = host.Shell.RootWorkItem.Services;
                // Registers null in place of the map view accessor.
                services.Add<IMapViewAccessor>(null);
                Assert.Empty(svc.RequestSelection(null).Data);
                // With no map view, showing a selection changes nothing.
                svc.RequestShowSelection(saved);
                services.Add<IMapViewAccessor>(map);
                services.Add<IDataTableContainer>(null);
                Assert.Empty(svc.RequestSelectionIDs());
                Assert.Empty(svc.RequestSelection("All links").Data);
                svc.RequestShowSelection(saved);
                // The map still shows the earlier selection: N3 on nodes and nothing on links.
                Assert.Equal(new[] { "N3" }, map.GetSelectedMuids("msm_Node"));
                Assert.Empty(map.GetSelectedMuids("msm_Link"));
            }
        }

        static string[] Checked(TreeNodeCollection c) =>
            c.Cast<TreeNode>().SelectMany(n => Checked(n.Nodes).Concat(n.Checked && n.Tag is string ? new[] { n.Text } : new string[0])).ToArray();

        // Clicks the item and picks the entry in the list dialog it opens; returns the entries offered.
        static List<string> Choose(ToolStripItem item, string entry)
        {
            var offered = new List<string>();
            // Enabled starts the timer at once, before the click opens the dialog.
            var timer = new Timer { Interval = 50, Enabled = true };
            timer.Tick += (s, e) =>
            {
                // Disposed on the first tick, so the dialog is answered once.
                timer.Dispose();
                var f = Application.OpenForms.Cast<Form>().Last();
                var l = TestHost.Find<ListBox>(f);
                // The list entries are strings and are returned as offered.
                offered.AddRange(l.Items.Cast<string>());
                l.SelectedItem = entry;
                f.DialogResult = DialogResult.OK;
            };
            item.PerformClick();
            return offered;
        }
    }
}
