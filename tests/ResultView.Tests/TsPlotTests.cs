/*
 * Tests the result tree and the time-series plot views through a TestHost opened on sample data.
 * Small helpers walk tree nodes by a path of texts, find the chart control inside a view and send
 * a key chord by reflection. The tests cover plotting checked or selected elements, marking one
 * plot active by keyboard, and adding elements by drop and by the legend menu. They also cover how
 * unchecking, reloading and removing in the tree change an open plot. Each test disposes its host,
 * and the next host resets the shared services.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.Chart.TSPlot;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using Xunit;

namespace ResultView.Tests
{
    public class TsPlotTests
    {
        /// <summary>
        /// Resolved once per class by walking up from the test assembly's folder until stubs/data
        /// holds the file.
        /// </summary>
        static readonly string Sample = TestHost.DataPath("sample.res");

        static TestHost Start()
        {
            var host = new TestHost();
            host.Open(Sample);
            return host;
        }

        /// <summary>
        /// Each step searches only the direct children of the previous node, starting at the tree's
        /// roots; First throws on a missing text, so a wrong path fails at once.
        /// </summary>
        static TreeNode Node(TestHost h, params string[] path)
        {
            TreeNode n = null;
            foreach (var text in path)
                n = (n?.Nodes ?? h.FileControl.TsTocTree.Nodes).Cast<TreeNode>().First(c => c.Text == text);
            return n;
        }

        static TsPlotView Chart(TSPlotView v) => TestHost.Find<TsPlotView>(v);

        /// <summary>
        /// Passes an empty Message, so the key data argument alone carries the chord to the view's
        /// key handler.
        /// </summary>
        static void AltShiftA(TSPlotView v) => TestHost.Call(v, "ProcessCmdKey", new Message(), Keys.A | Keys.Shift | Keys.Alt);

        [Fact]
        public void PlotTimeSeriesOpensATabWithConvertedValuesDeleteValuesAndLinkPointLabels()
        {
            using (var h = Start())
            {
                // Two elements are checked, and the single plot command below plots both of them.
                Node(h, "sample.res", "Water Level (Node)", "N2").Checked = true;
                Node(h, "sample.res", "Discharge (Link)", "L1").Checked = true;
                h.TreeCommand("Plot time series");

                Assert.StartsWith("Ts Plot (", h.Shell.MdiWorkspace.SelectedTab.Text);
                var data = Chart(h.Views<TSPlotView>().Single()).GetTsData().ToDictionary(d => d.ElementId);
                // The node gives one series, while the one checked link gives three, keyed by the
                // suffixes 0, 50 and 100.
                Assert.Equal(new[] { "N2", "L1(N1 -> N2)0", "L1(N1 -> N2)50", "L1(N1 -> N2)100" }, data.Keys);
                var n2 = data["N2"];
                Assert.Equal("m", n2.Unit);
                Assert.Equal(new[] { 9.5, 9.859 }, n2.YValues.Take(2));
                Assert.Equal(-1e-35, n2.NullValue);
                // The sixth value equals the series null value, so a missing value is kept as that
                // marker instead of being dropped.
                Assert.Equal(n2.NullValue, n2.YValues[5]);
                var l1 = data["L1(N1 -> N2)50"];
                Assert.Equal("l/s", l1.Unit);
                Assert.Equal(61.6, l1.YValues[1], 6);
                // X values are OLE automation dates, and the nine-digit precision allows for
                // floating-point rounding.
                Assert.Equal(new DateTime(2024, 5, 1, 6, 10, 0).ToOADate(), l1.XValues[1], 9);
                // The animation service is process-wide, and plotting sets its step count.
                Assert.Equal(14, LANNOLOR.ResultPresenter.ResultTocControl.Interface.AnimateService.Instance.StepsCount);
            }
        }

        [Fact]
        public void AltShiftAMarksOnlyThatPlotActive()
        {
            using (var h = Start())
            {
                // No node is checked here, so each plot command uses the selected node and opens
                // its own tab.
                h.FileControl.TsTocTree.SelectedNode = Node(h, "sample.res", "Water Level (Node)", "N1");
                h.TreeCommand("Plot time series");
                h.TreeCommand("Plot time series");
                var plots = h.Views<TSPlotView>();
                // The chord is pressed on the first plot and then on the second, and only the
                // second tab's title may end with " <Active>".
                AltShiftA(plots[0]);
                AltShiftA(plots[1]);
                Assert.Equal(new[] { false, true }, h.Shell.MdiWorkspace.TabPages.Cast<TabPage>().Select(p => p.Text.EndsWith(" <Active>")));
            }
        }

        // A result file dropped from the tree and the legend's "Add selected items" add the tree's chosen
        // elements: a new unit goes to axis 1, a plotted unit to its axis.
        [Fact]
        public void DroppedFileAndLegendAddBringTheChosenElements()
        {
            using (var h = Start())
            {
                h.FileControl.TsTocTree.SelectedNode = Node(h, "sample.res", "Water Level (Node)", "N1");
                h.TreeCommand("Plot time series");
                var chart = Chart(h.Views<TSPlotView>().Single());

                h.FileControl.TsTocTree.SelectedNode = Node(h, "sample.res", "Discharge (Link)", "L2");
                var data = new DataObject();
                // The drop data carries the file's properties from the root node's Tag, and the
                // chart adds what is selected in the tree at that moment, here L2.
                data.SetData(typeof(TsFileProperties), ((TsFileNode)Node(h, "sample.res").Tag).FileProperties);
                TestHost.Call(chart, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));

                h.FileControl.TsTocTree.SelectedNode = Node(h, "sample.res", "Water Level (Node)", "N3");
                var legend = TestHost.Find<TreeView>(chart);
                // The right click on the legend's first node comes before the menu item, which is
                // read from the chart's private _menu field.
                TestHost.Call(legend, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(legend.Nodes[0], MouseButtons.Right, 1, 0, 0));
                ((ContextMenuStrip)typeof(TsPlotView).GetField("_menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chart))
                    .Items.Cast<ToolStripItem>().First(i => i.Text == "Add selected items").PerformClick();

                var axes = chart.TSDict.ToDictionary(kv => kv.Key.Name, kv => kv.Value.YAxis);
                Assert.Equal(new[] { "Water Level N1", "Discharge L2 0", "Discharge L2 40", "Discharge L2 80", "Discharge L2 120", "Water Level N3" }, axes.Keys);
                // Discharge is a new unit, so all four L2 series go to axis 1, while N3 shares
                // N1's unit and joins axis 0.
                Assert.Equal(new[] { 0, 1, 1, 1, 1, 0 }, axes.Values);
            }
        }

        [Fact]
        public void TreeChangesUpdateThePlotAndCloseItWhenNothingIsLeft()
        {
            // Works on a temp copy because the test rewrites the file; the true flag overwrites a
            // copy left by an earlier run.
            var file = Path.Combine(Path.GetTempPath(), "reload.res");
            File.Copy(Sample, file, true);
            using (var h = new TestHost())
            {
                h.Open(file);
                Node(h, "reload.res", "Water Level (Node)", "N1").Checked = true;
                Node(h, "reload.res", "Discharge (Link)", "L1").Checked = true;
                h.TreeCommand("Plot time series");
                var plot = h.Views<TSPlotView>().Single();
                var chart = Chart(plot);

                // Unchecking the link group removes every link series, leaving only N1.
                Node(h, "reload.res", "Discharge (Link)").Checked = false;
                TestHost.Pump();
                var left = chart.GetTsData().Single();
                Assert.Equal("Water Level N1", left.Name);
                Assert.Equal(10.287, left.YValues[1]);

                // A rerun rewrites the file; reloading it brings the new values to the plot.
                File.WriteAllText(file, File.ReadAllText(file).Replace("N1 10.000 10.287", "N1 10.000 12.5"));
                h.FileControl.TsTocTree.SelectedNode = Node(h, "reload.res");
                h.TreeCommand("Reload file");
                // The same chart object is read after the reload, so the new value has to reach
                // the existing plot.
                Assert.Equal(12.5, chart.GetTsData().Single().YValues[1]);

                // Remove acts on the file node that is still selected; the plot loses all its
                // items and its tab closes.
                h.TreeCommand("Remove");
                Assert.Empty(chart.AllPlottedItems);
                Assert.Empty(h.Views<TSPlotView>());

                h.Open(file);
                h.FileControl.TsTocTree.SelectedNode = Node(h, "reload.res", "Water Level (Node)", "N3");
                h.TreeCommand("Plot time series");
                // Assert.Same requires the very TSPlotView from before, so plotting after the
                // reopen reuses that view.
                Assert.Same(plot, h.Views<TSPlotView>().Single());
            }
        }
    }
}
