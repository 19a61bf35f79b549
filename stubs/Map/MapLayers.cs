// Stand-in for the ThinkGeo-based result map's layer objects: result layers, background image layers and their
// manager, and the layer styles (IStyleAppearance) that the map's table of contents lists.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.MockupData;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    // One item set of one result file on the map; FilePath, the dataset and the value range are set when shown.
    public class ResultLayer
    {
        public static ResultLayer Create(Guid sourceFileId, TsItemSet itemSet) => new ResultLayer { SourceFileId = sourceFileId.ToString(), ItemSet = itemSet };
        public TsItemSet ItemSet { get; internal set; }
        public string SourceFileId { get; internal set; }
        public string LayerId { get; } = Guid.NewGuid().ToString();
        public LayerDataMode Mode { get; set; } = LayerDataMode.DynamicData;
        public string FilePath { get; set; }
        internal IResultDataset Data;
        internal double Min, Max;
    }
}

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers
{
    // Only Image layers are drawn (any picture GDI+ reads); the other kinds are listed but not rendered.
    public enum BackLayerType { Image, FeatureFile, MzChartRaster }

    public class BackgroundLayer
    {
        public BackgroundLayer(string path, BackLayerType type)
        {
            Path = path; LayerType = type;
            if (type == BackLayerType.Image) Picture = System.Drawing.Image.FromFile(path);
        }
        public BackLayerType LayerType { get; }
        public string Path { get; }
        public Image Picture { get; }
    }

    public class BackLayersManager
    {
        readonly ResultMapView _view;
        internal BackLayersManager(ResultMapView view) { _view = view; }

        // Adds the layer under the result layers; position counts from the top of the background layers (1 = top).
        public BackgroundLayer AddBackLayer(string path, BackLayerType type, ISymbologyUIControlData dataSource, int position)
        {
            var layer = new BackgroundLayer(path, type);
            var a = new LANNOLOR.Chart.Map.ResultMapWithToc.BackLayerAppearance(layer);
            if (dataSource != null) a.DataSource = dataSource;
            _view.AddBackground(a, position);
            return layer;
        }
    }
}

namespace LANNOLOR.Chart.Map.ResultMapWithToc
{
    public abstract class MapStyleAppearance : IStyleAppearance
    {
        public int SourceIndex { get; set; }
        public string Target { get; set; }
        public string TocGroupName { get; set; }
        public string TocSource { get; set; }
        public bool Visible { get; set; } = true;
        public bool AllowRemoveFromToc { get; set; } = true;
        public Color Color { get; set; } = Color.SteelBlue;
        public DashStyle DashStyle { get; set; }
        public bool DashStyleSupport { get; set; }
        public int DrawingIndex { get; set; }
        public Color LineColor { get; set; } = Color.SteelBlue;
        public Color MarkerColor { get; set; } = Color.SteelBlue;
        public int MarkerSize { get; set; } = 8;
        public PointStyle MarkerStyle { get; set; }
        public bool MarkerSupport { get; set; }
        public string Name { get; set; }
        public PointStyle PointStyle { get; set; }
        public ShapeType ShapeType { get; set; }
        public bool ShowMarker { get; set; }
        public int Size { get; set; } = 8;
        public string Title { get; set; }
        public int Width { get; set; } = 2;
        public IMapSuiteSymbology MapSuiteSymbology { get; set; }
        public override string ToString() => Title;
    }

    public class ResultStyleAppearance : MapStyleAppearance
    {
        readonly ResultLayer _layer;
        public ResultStyleAppearance(ResultLayer layer)
        {
            _layer = layer;
            bool node = layer.ItemSet.NetType == NetElementType.Node;
            ShapeType = node ? ShapeType.Point : ShapeType.Line;
            MarkerSupport = ShowMarker = node;
            DashStyleSupport = !node;
            PointStyle = MarkerStyle = PointStyle.Circle;
            Name = layer.LayerId;
            Title = layer.ItemSet.ToString();
            MapSuiteSymbology = node ? (IMapSuiteSymbology)new MapSuiteSymbologyPoint() : new MapSuiteSymbologyLine();
        }
        public ResultLayer GetResultLayer() => _layer;
    }

    public class BackLayerAppearance : MapStyleAppearance
    {
        readonly BackgroundLayer _layer;
        public BackLayerAppearance(BackgroundLayer layer)
        {
            _layer = layer;
            ShapeType = ShapeType.Area;
            Name = Title = System.IO.Path.GetFileName(layer.Path);
            DataSource = layer.LayerType == BackLayerType.Image
                ? new ImageLayerSymbologyData { FileName = layer.Path, Title = Title, ImageFormat = layer.Picture.RawFormat }
                : layer.LayerType == BackLayerType.FeatureFile
                    ? new FeatureFileLayerSymbologyData { FileName = layer.Path, Title = Title }
                    : (ISymbologyUIControlData)new MzChartRasterSymbologyData { FileName = layer.Path, Title = Title };
        }
        public BackgroundLayer GetBackGroudLayer() => _layer;
        public ISymbologyUIControlData DataSource { get; set; }
    }

    [Serializable]
    public class SymbologyCategorySetting : ISymbologyCategorySetting
    {
        public ISymbologyFeatureStyle SymbolFeature { get; set; }
        public SymbologyOption SymbolType { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public bool IsOthersStyle { get; set; }
    }
}
