/*
 * Drives result map views through a TestHost. Each test writes or opens result files, opens maps
 * with tree commands, and calls the maps' mouse, key and drag-drop handlers by name through
 * TestHost.Call. The helpers find tree nodes by their text, list a map's result layers as
 * "file:item set", and turn network node positions into screen points so that clicks land on
 * chosen elements. A WinForms timer answers the modal dialogs that commands open. AnimateService
 * and AsyncAnimationManager are shared across tests, so step counts are compared with values read
 * earlier in the same test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.Chart.Map.ResultMapWithToc;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using LANNOLOR.MapSuite.DesktopEdition;
using LANNOLOR.Services;
using Xunit;

namespace ResultView.Tests
{
    /// <summary>Result maps: shown from the tree, driven by the user, following the tree, closed and cached.</summary>
    public class MapTests
    {
        /// <summary>
        /// The tests expect this file to hold nodes N1, N2 and N3, links whose ids start with L1
        /// and L2, and the item sets "Water Level" and "Discharge".
        /// </summary>
        static readonly string Sample = TestHost.DataPath("sample.res");

        // A small result file in the stand-in format: nodes A and B, link R, "steps" steps from the given year.
        static string WriteRes(string name, int steps, int year = 2031)
        {
            // The name is fixed, so a rerun overwrites the file. TreeChangesReachTheMaps relies on
            // this when it rewrites the same file with more steps.
            var path = Path.Combine(Path.GetTempPath(), name);
            // Holds one value per step, for example "1 2 3" when steps is 3. Each VALUES row gets
            // this list, so every series has exactly "steps" values.
            var v = string.Join(" ", Enumerable.Range(1, steps));
            File.WriteAllText(path, $"TITLE t\nSTART {year}-01-01 00:00:00\nTIMESTEP 60\nSTEPS {steps}\nDELETE -1E-35\n" +
                "NODE A 0 0\nNODE B 10 10\nLINK R A B 0 14\nITEM \"Water Level\" Node 1000 1000 \"l\"\nITEM Discharge Link 2000 2001 \"q\"\n" +
                $"VALUES \"Water Level\" A {v}\nVALUES \"Water Level\" B {v}\nVALUES Discharge R 0 {v}\nVALUES Discharge R 14 {v}\n");
            return path;
        }

        static TreeNode Node(TestHost host, string file, string itemSet = null)
        {
            // Matches on the file name only, not the full path. First throws
            // InvalidOperationException when no top-level node matches.
            var f = host.FileControl.TsTocTree.Nodes.Cast<TreeNode>().First(n => n.Text == Path.GetFileName(file));
            // Uses a prefix match, so "Water Level" finds a node whose text adds more after the
            // item set name.
            return itemSet == null ? f : f.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(itemSet));
        }

        static ResultMapView ShowOnMap(TestHost host, string file, string itemSet)
        {
            host.TreeCommand("Show on result map", Node(host, file, itemSet));
            // Relies on the command selecting the tab of the map it opened or reused. The cast
            // throws if that tab holds another kind of view.
            return (ResultMapView)host.Shell.MdiWorkspace.SelectedTab.Controls[0];
        }

        static string[] Layers(ResultMapView map) =>
            map.GetMapLayers().OfType<ResultStyleAppearance>().Select(a => Path.GetFileName(a.GetResultLayer().FilePath) + ":" + a.GetResultLayer().ItemSet.Item).ToArray();

        // The screen point midway between the given nodes of the file on the map.
        static Point At(ResultMapView map, string file, params string[] nodes)
        {
            // The dataset is looked up by the full path under which the file was opened.
            var ds = ServiceLocator.Get<IDiscreteService<IResultDataset, string>>("ResultDataService.TsContainerService").Get(file);
            var pts = nodes.Select(n => (PointF)TestHost.Call(map.Map, "ToScreen", ds.GetNodeLocation(n))).ToList();
            // For example, nodes shown at (100,40) and (140,60) give (120,50). That is the middle
            // of the link between them, where a pick or double-click hits the link.
            return Point.Round(new PointF(pts.Average(p => p.X), pts.Average(p => p.Y)));
        }

        static void Mouse(ResultMapView map, string what, MouseButtons b, Point p) =>
            TestHost.Call(map.Map, what, new MouseEventArgs(b, what == "OnMouseDoubleClick" ? 2 : 1, p.X, p.Y, 0));

        static string[] Series(TSPlotView plot) =>
            TestHost.Find<LANNOLOR.Chart.TSPlot.TsPlotView>(plot).GetTsData().Select(d => d.ElementId).ToArray();

        // Answers the next modal dialog: picks the list entry (or cancels with -1) and records the entries offered.
        static string[] AnswerDialog(Action open, int choice)
        {
            // Stays null if no modal dialog appears while open() runs.
            string[] offered = null;
            // A WinForms timer ticks on the UI thread. The modal loop started inside open() keeps
            // pumping messages, so the tick can reach the dialog while open() is blocked.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                // Until the dialog is shown, each tick finds nothing and waits for the next 50 ms.
                if (form == null) return;
                // Stopping first means the dialog is answered only once.
                timer.Stop();
                var list = TestHost.Find<ListBox>(form);
                offered = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                if (choice >= 0) list.SelectedIndex = choice;
                // Setting DialogResult closes the modal form, which lets open() return.
                form.DialogResult = choice >= 0 ? DialogResult.OK : DialogResult.Cancel;
            };
            timer.Start();
            open();
            timer.Dispose();
            return offered;
        }

        [Fact]
        public void MapFromTheTreeShowsTheLayerAndJoinsTheAnimation()
        {
            using (var host = new TestHost())
            {
                var file = WriteRes("maps_job4.res", 7, 2032);
                host.Open(Sample, file);
                var map = ShowOnMap(host, Sample, "Discharge");
                // Read after the first map exists, so the next assertion measures only what the
                // second file adds.
                int steps = AnimateService.Instance.StepsCount;

                Assert.StartsWith("Result Map(", host.Shell.MdiWorkspace.SelectedTab.Text);
                Assert.Equal(new[] { "sample.res:Discharge" }, Layers(map));
                // Discharge is a link item set, so the map gets a link layer and no node layer.
                // HasDynamic marks the map as animated.
                Assert.True(map.Map.HasDynamic && map.HasResultLayer(Sample, NetElementType.Link));
                Assert.False(map.HasResultLayer(Sample, NetElementType.Node));
                // The new file's 7 steps reach the animation, whose buttons come alive.
                ShowOnMap(host, file, "Water Level");
                // The second file's 7 steps are added to the earlier total.
                Assert.Equal(steps + 7, AnimateService.Instance.StepsCount);
                Assert.True(AsyncAnimationManager.AsyncAnimationActivated);
                // Closing the project resets the shared animation state before the host is
                // disposed.
                host.Shell.CloseProject();
            }
        }

        [Fact]
        public void DoubleClickOnAnElementPlotsItIntoANewOrTheActivePlot()
        {
            using (var host = new TestHost())
            {
                host.Open(Sample);
                var map = ShowOnMap(host, Sample, "Water Level");

                // No plot is open yet, so the double-click on N1 creates one.
                Mouse(map, "OnMouseDoubleClick", MouseButtons.Left, At(map, Sample, "N1"));
                var plot = host.Views<TSPlotView>().Single();
                Assert.StartsWith("Ts Plot", host.Shell.MdiWorkspace.SelectedTab.Text);
                Assert.Equal(new[] { "N1" }, Series(plot));

                // Marked active (Alt+Shift+A), the plot takes the next element.
                var msg = new Message();
                // Calls the key handler directly with a default Message and the key combination as
                // keyData.
                TestHost.Call(plot, "ProcessCmdKey", msg, Keys.A | Keys.Shift | Keys.Alt);
                host.Shell.MdiWorkspace.Show(map);
                Mouse(map, "OnMouseDoubleClick", MouseButtons.Left, At(map, Sample, "N3"));
                // Single shows that no second plot opened: N3 was appended to the marked plot.
                Assert.Equal(new[] { "N1", "N3" }, Series(host.Views<TSPlotView>().Single()));
                host.Shell.CloseProject();
            }
        }

        [Fact]
        public void DroppedFilesAndTheAddButtonAddLayers()
        {
            using (var host = new TestHost())
            {
                var second = WriteRes("maps_second.res", 3);
                host.Open(Sample, second);
                var map = ShowOnMap(host, Sample, "Discharge");

                var data = new DataObject();
                // The drop data is keyed by the TsFileProperties type and taken from the second
                // file node's Tag.
                data.SetData(typeof(TsFileProperties), ((TsFileNode)Node(host, second).Tag).FileProperties);
                TestHost.Call(map.Map, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                // Other dragged data is ignored.
                TestHost.Call(map.Map, "OnDragDrop", new DragEventArgs(new DataObject("text"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                // Only the dropped file's layer was added, at the front, so the plain-text drop
                // changed nothing.
                Assert.Equal(new[] { "maps_second.res:Water Level", "sample.res:Discharge" }, Layers(map));

                // The add button takes its item set from the tree's current selection.
                host.FileControl.TsTocTree.SelectedNode = Node(host, Sample, "Water Level");
                TestHost.Find<Button>(map).PerformClick();
                Assert.Equal(new[] { "sample.res:Water Level", "maps_second.res:Water Level", "sample.res:Discharge" }, Layers(map));
                host.Shell.CloseProject();
            }
        }

        [Fact]
        public void PickFromMapOffersMatchingMapsAndPlotsThePickedElements()
        {
            using (var host = new TestHost())
            {
                var second = WriteRes("maps_pick.res", 3);
                host.Open(Sample, second);
                // Three maps follow: the sample's links, the second file's links, and the sample's
                // nodes.
                var links = ShowOnMap(host, Sample, "Discharge");
                ShowOnMap(host, second, "Discharge");
                ShowOnMap(host, Sample, "Water Level");
                var pick = Node(host, Sample, "Discharge");

                // Only the map with the file's links is offered; cancelling picks nothing.
                var offered = AnswerDialog(() => host.TreeCommand("Pick elements from map", pick), -1);
                // The entry "New result map" comes first, at index 0. It is followed only by maps
                // that show this file's links, so the sample's link map is at index 1.
                Assert.Equal(new[] { "New result map", links.MapTitle }, offered);
                // A right click ends pick mode. Nothing was picked, so no plot opens.
                Mouse(links, "OnMouseClick", MouseButtons.Right, Point.Empty);
                Assert.Empty(host.Views<TSPlotView>());

                AnswerDialog(() => host.TreeCommand("Pick elements from map", pick), 1);
                // Choosing an existing map brings its tab forward.
                Assert.Same(links, host.Shell.MdiWorkspace.SelectedTab.Controls[0]);
                // Clicks midway between N2 and N3, on the link that joins them.
                Mouse(links, "OnMouseClick", MouseButtons.Left, At(links, Sample, "N2", "N3"));
                Mouse(links, "OnMouseClick", MouseButtons.Right, Point.Empty);
                // The picked link's series id starts with its id "L2" and an opening parenthesis.
                Assert.StartsWith("L2(", Series(host.Views<TSPlotView>().Single()).Single());

                // "New result map" opens a static map of the item set in pick mode.
                AnswerDialog(() => host.TreeCommand("Pick elements from map", pick), 0);
                var added = host.Views<ResultMapView>().Last();
                // The three maps shown earlier plus the one just created.
                Assert.Equal(4, host.Views<ResultMapView>().Length);
                Assert.Equal(new[] { "sample.res:Discharge" }, Layers(added));
                // A map opened for picking is static, not animated.
                Assert.False(added.Map.HasDynamic);
                Mouse(added, "OnMouseClick", MouseButtons.Left, At(added, Sample, "N1", "N2"));
                Mouse(added, "OnMouseClick", MouseButtons.Right, Point.Empty);
                Assert.StartsWith("L1(", Series(host.Views<TSPlotView>().Last()).Single());
                host.Shell.CloseProject();
            }
        }

        [Fact]
        public void TreeChangesReachTheMaps()
        {
            using (var host = new TestHost())
            {
                var second = WriteRes("maps_tree.res", 3, 2033);
                host.Open(Sample, second);
                var only = ShowOnMap(host, Sample, "Discharge");
                var both = ShowOnMap(host, Sample, "Water Level");
                host.FileControl.TsTocTree.SelectedNode = Node(host, second, "Water Level");
                // Adds the second file's Water Level to the map that already shows the sample's
                // Water Level.
                TestHost.Find<Button>(both).PerformClick();

                host.TreeCommand("Remove", Node(host, Sample));
                // The map that held only the sample's layer has closed. The other map keeps the
                // second file's layer.
                Assert.Equal(new[] { both }, host.Views<ResultMapView>());
                Assert.Equal(new[] { "maps_tree.res:Water Level" }, Layers(both));

                // Reloading re-reads the file: its new steps reach the animation.
                int steps = AnimateService.Instance.StepsCount;
                // Rewrites the same file with 5 steps instead of 3.
                WriteRes("maps_tree.res", 5, 2033);
                host.TreeCommand("Reload file", Node(host, second));
                // Worked example: the count grows by 5 - 3 = 2, so the file's old steps were
                // replaced, not added again.
                Assert.Equal(steps + 2, AnimateService.Instance.StepsCount);

                // Unchecking the item set drops its layer; the map stays open.
                Node(host, second, "Water Level").Checked = false;
                // Pumps queued messages so that the check-state change reaches the map before the
                // assertions.
                TestHost.Pump();
                Assert.Empty(Layers(both));
                Assert.Equal(new[] { both }, host.Views<ResultMapView>());
                host.Shell.CloseProject();
            }
        }

        [Fact]
        public void ClosedViewsAreClearedAndThreeStayCached()
        {
            using (var host = new TestHost())
            {
                host.Open(Sample);
                // Each call opens a new map, since all four views are distinct.
                var maps = Enumerable.Range(0, 4).Select(i => ShowOnMap(host, Sample, "Discharge")).ToArray();
                Assert.Equal(4, maps.Distinct().Count());

                // A closed tab's map is cleared and stays registered; the next map reuses it.
                host.Shell.MdiWorkspace.Close(maps[1]);
                Assert.Empty(maps[1].GetMapLayers());
                // Other maps remain open, so the animation stays active.
                Assert.True(AsyncAnimationManager.AsyncAnimationActivated);
                // The next request reuses the cleared map instead of creating a fifth one.
                Assert.Same(maps[1], ShowOnMap(host, Sample, "Water Level"));

                host.TreeCommand("Remove", Node(host, Sample));
                Assert.Empty(host.Views<ResultMapView>());
                var registered = host.ModuleWorkItem.SmartParts.FindByType<ResultMapView>();
                // Once all maps are gone, the first three stay registered with the work item and
                // the fourth is disposed.
                Assert.Equal(maps.Take(3), registered);
                Assert.True(maps[3].IsDisposed);
                Assert.False(AsyncAnimationManager.AsyncAnimationActivated);
            }
        }
    }
}
