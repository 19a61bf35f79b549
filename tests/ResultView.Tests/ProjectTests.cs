/*
 * Round-trips project content through project files in the temp folder. The content covers tree
 * folders and unchecked item sets, open map and plot views with their styles, and layer
 * symbologies written by the layout serializer. Each test saves, closes or clears, then opens or
 * reloads and compares. Menu runs a tree command and fills in the text dialog it may open, using a
 * timer as MapTests does. Flat and Strip reduce the serializer's nested dictionaries to sortable
 * "path=value" strings or drop keys from them, so saved and reloaded forms compare regardless of
 * key order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.ResultView;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ProjectNodeData.ResultViewCommon;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.SharedComponents.BackNode;
using ResultLayer = LANNOLOR.Chart.Map.ResultMapViewThinkgeo.ResultLayer;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.MockupData;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
using LANNOLOR.Chart.Map.ResultMapWithToc;
using LANNOLOR.Chart.TimeSeries;
using LANNOLOR.Chart.TSPlot;
using LANNOLOR.MapSuite.UserControls.Symbology;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using Xunit;

namespace ResultView.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// The prefix groups this class's files in the temp folder. Fixed names make reruns
        /// overwrite them.
        /// </summary>
        static string Temp(string name) => Path.Combine(Path.GetTempPath(), "rvproj_" + name);

        static string SecondFile()
        {
            var p = Temp("second.res");
            // The copy has the same content at another path, so the tree shows two file nodes. The
            // existing copy is overwritten.
            File.Copy(TestHost.DataPath("sample.res"), p, true);
            return p;
        }

        // Runs a tree context-menu command; a dialog it opens gets the text typed and OK.
        static void Menu(TestHost host, string text, string typed = null)
        {
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                var f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                if (f == null) return;
                t.Stop();
                // Types into the first text box found in the dialog.
                TestHost.Find<TextBox>(f).Text = typed;
                f.DialogResult = DialogResult.OK;
            };
            // The timer starts only when text is given. Without text, no dialog is expected, and
            // nothing would be answered.
            if (typed != null) t.Start();
            host.TreeCommand(text);
            t.Dispose();
        }

        [Fact]
        public void TreeWithFolderAndFilesSavesAndOpensBack()
        {
            using (var host = new TestHost())
            {
                string a = TestHost.DataPath("sample.res"), b = SecondFile(), project = Temp("tree.rvp");
                host.Open(a, b);
                var tree = host.FileControl.TsTocTree;
                Menu(host, "New folder", "Rain events");
                // The file goes into the folder as a drag onto it does.
                var root = tree.ExportData();
                var folder = root.Childs.OfType<TsFolderNode>().Single();
                var fileB = root.Childs.OfType<TsFileNode>().Single(f => f.FilePath == b);
                root.Childs.Remove(fileB);
                folder.Add(fileB);
                tree.LoadTsTree(root);
                // Unchecks the second file's link item set. The saved properties then hold a false
                // entry, which is checked after reopening.
                host.TreeNodes.First(n => n.Tag is TsItemSet && ((TsItemSet)n.Tag).NetType == NetElementType.Link && n.Parent.Tag == fileB).Checked = false;

                host.Shell.SaveProject(project);
                host.Shell.CloseProject();
                Assert.Empty(tree.ExportData().Childs);
                // A project whose root holds no result node shows an empty tree.
                host.Shell.Fire("topic://Shell/PreProjcetUpdated", new OpenOrNewProjectEventArgs(new ProjectRootBackNode()));
                Assert.Empty(host.FileControl.TsTocTree.ExportData().Childs);
                host.Shell.OpenProject(project);

                root = host.FileControl.TsTocTree.ExportData();
                // Sorted by name, because only membership is asserted, not order.
                Assert.Equal(new[] { "Rain events", "sample.res" }, root.Childs.Select(c => c.Name).OrderBy(n => n));
                var back = root.Childs.OfType<TsFolderNode>().Single().Childs.OfType<TsFileNode>().Single();
                Assert.Equal(b, back.FilePath);
                Assert.Equal(fileB.FileProperties.BeginDate, back.FileProperties.BeginDate);
                Assert.Equal(fileB.FileProperties.TimeStep, back.FileProperties.TimeStep);
                // Both sides are sorted by key text, so dictionary order cannot fail the
                // comparison.
                Assert.Equal(fileB.FileProperties.DataTypesContained.OrderBy(k => k.Key.ToString()), back.FileProperties.DataTypesContained.OrderBy(k => k.Key.ToString()));
                Assert.Contains(false, back.FileProperties.DataTypesContained.Values);

                // File nodes saved without their properties open and save again, also when the file cannot be read.
                var nodes = host.Shell.ProjectFile.Load(project);
                foreach (var data in nodes.Values.OfType<ProjectResultFileData>()) data.FileProperties = null;
                // Points the second file entry at a path that does not exist.
                nodes.Values.OfType<ProjectResultFileData>().Single(d => d.FilePath == b).FilePath = Temp("moved.res");
                host.Shell.ProjectFile.Save(project, nodes);
                host.Shell.OpenProject(project);
                host.Shell.SaveProject(project);
                // Of the two file entries, exactly one is saved again without properties.
                Assert.Equal(1, host.Shell.ProjectFile.Load(project).Values.OfType<ProjectResultFileData>().Count(d => d.FileProperties == null));
            }
        }

        [Fact]
        public void MapLayersAndPlotSeriesComeBackAfterSaveAndOpen()
        {
            using (var host = new TestHost())
            {
                string a = TestHost.DataPath("sample.res"), project = Temp("layout.rvp"), png = Temp("back.png");
                // A 20×20 PNG written to disk, so the image background layer has a real file to
                // load.
                using (var bmp = new Bitmap(20, 20)) bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                host.Open(a);
                var tree = host.FileControl.TsTocTree;
                tree.SelectedNode = host.TreeNodes.First(n => n.Tag is TsItemSet && ((TsItemSet)n.Tag).NetType == NetElementType.Node);
                Menu(host, "Show on result map");
                var map = host.ModuleWorkItem.SmartParts.FindByType<ResultMapView>().Single();
                map.AddBackgroundLayer(png, BackLayerType.Image);
                var result = map.GetMapLayers().OfType<ResultStyleAppearance>().Single();
                result.Color = Color.Gold;
                ((MapSuiteSymbologyPoint)result.MapSuiteSymbology).PointStyles[SymbologyOption.SingleSymbol].PointSize = 12.5;
                // Element rows carry their id string as Tag. Checking N1 and N3 is what "Plot time
                // series" plots.
                host.TreeNodes.First(n => (n.Tag as string) == "N1").Checked = true;
                host.TreeNodes.First(n => (n.Tag as string) == "N3").Checked = true;
                Menu(host, "Plot time series");
                // A second map, closed before the save, does not come back.
                host.TreeCommand("Show on result map", host.TreeNodes.First(n => n.Tag is TsItemSet && ((TsItemSet)n.Tag).NetType == NetElementType.Link));
                // Closes the link map before the save, so the project holds one map.
                host.Shell.MdiWorkspace.Close(host.Views<ResultMapView>().Single(v => v != map));
                var plot = host.ModuleWorkItem.SmartParts.FindByType<TSPlotView>().Single();
                var plotCtrl = TestHost.Find<TsPlotView>(plot);
                var ids = plotCtrl.AllPlottedItems.ToList();
                Assert.Equal(2, ids.Count);
                // Stores a title and grid flag under the plot's default target, to be read back
                // after reopening.
                plotCtrl.UpdateChartStyles(new Dictionary<string, TimeSeriesChartStyle> { { TsPlotView.DefaultTarget, new TimeSeriesChartStyle { Title = "Levels", ShowGrid = false } } });

                host.Shell.SaveProject(project);
                host.Shell.CloseProject();
                Assert.Empty(host.Shell.MdiWorkspace.SmartParts);
                host.Shell.OpenProject(project);
                // Pumps messages so the reopened views finish loading.
                TestHost.Pump();

                var views = host.Shell.MdiWorkspace.SmartParts;
                // The restored map and plot only. The closed map is not restored.
                Assert.Equal(2, views.Count);
                var map2 = views.OfType<ResultMapView>().Single();
                var layers = map2.GetMapLayers().ToList();
                var result2 = layers.OfType<ResultStyleAppearance>().Single();
                Assert.Equal(Color.Gold, result2.Color);
                Assert.Equal(12.5, ((MapSuiteSymbologyPoint)result2.MapSuiteSymbology).PointStyles[SymbologyOption.SingleSymbol].PointSize);
                Assert.Equal(png, layers.OfType<BackLayerAppearance>().Single().GetBackGroudLayer().Path);
                var plot2 = TestHost.Find<TsPlotView>(views.OfType<TSPlotView>().Single());
                Assert.Equal(ids, plot2.AllPlottedItems);
                // The style is read back as a dictionary keyed by property name.
                var style = (IDictionary<string, object>)plot2.GetChartStyle(TsPlotView.DefaultTarget);
                Assert.Equal("Levels", style["Title"]);
                Assert.Equal(false, style["ShowGrid"]);
            }
        }
    
        /// <summary>
        /// Example: {"a": {"b": 1}} with path "" gives "/a/b=1". Entries under "layer_id" are left
        /// out at every level.
        /// </summary>
        static IEnumerable<string> Flat(object v, string path) => v is IDictionary<string, object> d
            ? d.Where(kv => kv.Key != "layer_id").SelectMany(kv => Flat(kv.Value, path + "/" + kv.Key)) : new[] { path + "=" + v };

        static void Strip(Dictionary<string, object> d, params string[] keys)
        {
            foreach (var k in keys) d.Remove(k);
            // Recurses only into values typed Dictionary<string, object>, so the keys are removed
            // at every such level.
            foreach (var inner in d.Values.OfType<Dictionary<string, object>>()) Strip(inner, keys);
        }

        // Point, line and area symbologies (default styles, categories, labels) of result layers, and the
        // feature-file and colour-raster symbologies of background layers, come back from the project file.
        [Fact]
        public void LayerSymbologiesRoundTripThroughTheProjectFile()
        {
            using (var host = new TestHost())
            {
                // Takes the map from the view accessor by name rather than from an open tab.
                var map = (ResultMapView)host.Shell.RootWorkItem.Services.Get<IResultModuleViewAccessor>().GetViewFromName("ResultMapAtY2024D1H2M3S4MS5");
                var layers = new List<IStyleAppearance>();
                foreach (var type in new[] { NetElementType.Node, NetElementType.Link, NetElementType.Link })
                {
                    var a = new ResultStyleAppearance(ResultLayer.Create(Guid.NewGuid(), new TsItemSet("Item", type))) { Width = 5 };
                    // The third layer, a link layer, gets an area symbology. The other two keep
                    // their default point and line symbologies.
                    var sym = (MapSuiteSymbologyBase)(a.MapSuiteSymbology = layers.Count == 2 ? new MapSuiteSymbologyArea() : a.MapSuiteSymbology);
                    sym.LabelField = "Id"; sym.FontSize = 11; sym.FontColor = Color.Olive; sym.SymbolField = "Value";
                    // Single throws unless the symbology holds exactly one default style.
                    var style = (sym as MapSuiteSymbologyPoint)?.PointStyles.Values.Single() ?? (sym as MapSuiteSymbologyLine)?.PolylineStyles.Values.Single()
                        ?? (ISymbologyFeatureStyle)((MapSuiteSymbologyArea)sym).PolygonStyles.Values.Single();
                    style.FillColor = Color.Orange; style.Transparency = 30;
                    if (style is SymbologyFeatureStylePoint p) p.PointSize = 6.5;
                    if (style is SymbologyFeatureStyleLine l) { l.LineThickness = 4; l.PositionOfArrow = PositionOfArrow.End; }
                    if (style is SymbologyFeatureStyleArea r) r.OutlineStyle = ThinkGeo.MapSuite.Core.LineDashStyle.Dot;
                    // Adds one category whose IsOthersStyle flag is set, so category settings are
                    // part of the round trip.
                    sym.SpecifiedSymbols.Add(new SymbologyCategorySetting { SymbolFeature = style, SymbolType = SymbologyOption.Category, Value = "1", Description = "one", IsOthersStyle = true });
                    layers.Add(a);
                }
                map.AddBackgroundLayer("features.shp", BackLayerType.FeatureFile);
                map.AddBackgroundLayer("raster.tif", BackLayerType.FeatureFile);
                // Newest layers come first, so backs[0] is the raster.tif layer and backs[1] the
                // features.shp layer.
                var backs = map.GetMapLayers().OfType<BackLayerAppearance>().ToList();
                var ff = (FeatureFileLayerSymbologyData)backs[1].DataSource;
                ff.PointSymbology.PointSize = 3.5; ff.PolylineSymbology.LineThickness = 7; ff.PolygonSymbology.FillColor = Color.Teal;
                // Replaces the first background layer's data with raster colour settings, so both
                // background symbology kinds are serialized.
                backs[0].DataSource = new ThinkGeoRasterSymbologyData { R = 10, G = 20, B = 30, FileName = "raster.tif" };
                layers.AddRange(backs);

                var serializer = new StyleAppearancePfsSerializer();
                var saved = serializer.SerializeStypeAppearance(layers);
                var project = Temp("symbology.rvp");
                // Stores the serialized layers as layout item "Test", key "map". It is saved with
                // no project nodes, cleared, then reloaded from the file.
                host.Shell.ProjectFile.LayoutManager.AddItemPropertyValuePair("Test", "map", saved);
                host.Shell.ProjectFile.Save(project, new Dictionary<string, IProjectData>());
                host.Shell.ProjectFile.LayoutManager.Clear();
                host.Shell.ProjectFile.Load(project);
                var loaded = (Dictionary<string, object>)host.Shell.ProjectFile.LayoutManager.ItemLayoutProperties("Test")["map"];
                // Deserializing and serializing again must give the same flattened set as the
                // original save.
                var back = serializer.SerializeStypeAppearance(serializer.DeserializeStypeAppearance(map, loaded));
                Assert.Equal(Flat(saved, "").OrderBy(x => x), Flat(back, "").OrderBy(x => x));

                // Saved while the colour ramp, size range or category list was null, these keys are absent.
                Strip(loaded, "color_range", "size_range", "classify_no");
                var read = serializer.DeserializeStypeAppearance(map, loaded).OfType<ResultStyleAppearance>().ToList();
                // All three result layers still load without those keys.
                Assert.Equal(3, read.Count);
                Assert.All(read, r => Assert.Equal("Id", ((ISymbologyLabel)r.MapSuiteSymbology).LabelField));
            }
        }
    }
}
