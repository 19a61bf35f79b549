using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.Chart.TSPlot;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl;
using Xunit;

namespace ResultView.Tests
{
    public class TsPlotTests
    {
        static readonly string Sample = TestHost.DataPath("sample.res");

        static TestHost Start()
        {
            var host = new TestHost();
            host.Open(Sample);
            return host;
        }

        static TreeNode Node(TestHost h, params string[] path)
        {
            TreeNode n = null;
            foreach (var text in path)
                n = (n?.Nodes ?? h.FileControl.TsTocTree.Nodes).Cast<TreeNode>().First(c => c.Text == text);
            return n;
        }

        static TsPlotView Chart(TSPlotView v) => TestHost.Find<TsPlotView>(v);

        static void AltShiftA(TSPlotView v) =>
            typeof(TSPlotView).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(v, new object[] { new Message(), Keys.A | Keys.Shift | Keys.Alt });

        [Fact]
        public void PlotTimeSeriesOpensATabWithConvertedValuesDeleteValuesAndLinkPointLabels()
        {
            using (var h = Start())
            {
                Node(h, "sample.res", "Water Level (Node)", "N2").Checked = true;
                Node(h, "sample.res", "Discharge (Link)", "L1").Checked = true;
                h.TreeCommand("Plot time series");

                Assert.StartsWith("Ts Plot (", h.Shell.MdiWorkspace.SelectedTab.Text);
                var data = Chart(h.Views<TSPlotView>().Single()).GetTsData().ToDictionary(d => d.ElementId);
                Assert.Equal(new[] { "N2", "L1(N1 -> N2)0", "L1(N1 -> N2)50", "L1(N1 -> N2)100" }, data.Keys);
                var n2 = data["N2"];
                Assert.Equal("m", n2.Unit);
                Assert.Equal(new[] { 9.5, 9.859 }, n2.YValues.Take(2));
                Assert.Equal(-1e-35, n2.NullValue);
                Assert.Equal(n2.NullValue, n2.YValues[5]);
                var l1 = data["L1(N1 -> N2)50"];
                Assert.Equal("l/s", l1.Unit);
                Assert.Equal(61.6, l1.YValues[1], 6);
                Assert.Equal(new DateTime(2024, 5, 1, 6, 10, 0).ToOADate(), l1.XValues[1], 9);
                Assert.Equal(14, LANNOLOR.ResultPresenter.ResultTocControl.Interface.AnimateService.Instance.StepsCount);
            }
        }

        [Fact]
        public void ActivePlotTakesRoutedSeriesAndANewUnitGoesToTheSecondAxis()
        {
            using (var h = Start())
            {
                h.FileControl.TsTocTree.SelectedNode = Node(h, "sample.res", "Water Level (Node)", "N1");
                h.TreeCommand("Plot time series");
                h.TreeCommand("Plot time series");
                var plots = h.Views<TSPlotView>();
                AltShiftA(plots[0]);
                AltShiftA(plots[1]);
                var ws = h.Shell.MdiWorkspace;
                Assert.Equal(new[] { false, true }, ws.TabPages.Cast<TabPage>().Select(p => p.Text.EndsWith(" <Active>")));

                var ids = new[]
                {
                    new TsDataId(Sample, new TsItemSet("Discharge", NetElementType.Link), "L2", 40),
                    new TsDataId(Sample, new TsItemSet("Water Level", NetElementType.Node), "N3", double.NaN)
                };
                Assert.True(TSPlotView.TryAdd2Active(ws, h.Tree.GetTsDataAdd2TsPlot(ids)));

                Assert.Single(Chart(plots[0]).AllPlottedItems);
                var axes = Chart(plots[1]).TSDict.ToDictionary(kv => kv.Key.Name, kv => kv.Value.YAxis);
                Assert.Equal(new[] { 0, 1, 0 }, new[] { "Water Level N1", "Discharge L2 40", "Water Level N3" }.Select(n => axes[n]));
            }
        }

        [Fact]
        public void TreeChangesUpdateThePlotAndCloseItWhenNothingIsLeft()
        {
            using (var h = Start())
            {
                Node(h, "sample.res", "Water Level (Node)", "N1").Checked = true;
                Node(h, "sample.res", "Discharge (Link)", "L1").Checked = true;
                h.TreeCommand("Plot time series");
                var plot = h.Views<TSPlotView>().Single();
                var chart = Chart(plot);

                Node(h, "sample.res", "Discharge (Link)").Checked = false;
                TestHost.Pump();
                var left = chart.GetTsData().Single();
                Assert.Equal("Water Level N1", left.Name);
                Assert.Equal(10.287, left.YValues[1]);

                h.FileControl.TsTocTree.SelectedNode = Node(h, "sample.res");
                h.TreeCommand("Reload file");
                Assert.Equal(10.287, chart.GetTsData().Single().YValues[1]);

                h.TreeCommand("Remove");
                Assert.Empty(chart.AllPlottedItems);
                Assert.Empty(h.Views<TSPlotView>());

                h.Open(Sample);
                h.FileControl.TsTocTree.SelectedNode = Node(h, "sample.res", "Water Level (Node)", "N3");
                h.TreeCommand("Plot time series");
                Assert.Same(plot, h.Views<TSPlotView>().Single());
            }
        }
    }
}
