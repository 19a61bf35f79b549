// Stand-in for the MapSuite symbology libraries (ThinkGeo core enums, the symbology data interfaces, the
// symbology objects of the map's layer styles, the mock-up background-layer data) and the MzChart palette types:
// plain [Serializable] data holders with non-null default settings, read and written by the layout serializers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using LANNOLOR.Generic.MikeZero.MzChart;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>
    /// ThinkGeo's PointSymbolType has further members, such as Cross, Diamond and Star2; this stub
    /// has only these four.
    /// </summary>
    public enum PointSymbolType { Circle, Square, Triangle, Star }
    /// <summary>
    /// ThinkGeo's LineDashStyle also has DashDotDot and Custom; this stub ends at DashDot.
    /// </summary>
    public enum LineDashStyle { Solid, Dash, Dot, DashDot }
}

namespace LANNOLOR.Generic.MikeZero.MzChart
{
    public enum ColorPaletteOption { Default, Custom }
    [Serializable] public class MzPalette { }
}

namespace LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface
{
    public enum FeatureType { Point, Polyline, Polygon, None, Line = Polyline, Area = Polygon }
    public enum CustomerLayerCatogary { FeatureFile, RasterFile, ColorRaster, MzChartRaster, NoLayer, Image = RasterFile, ThinkGeoRaster = ColorRaster }
    public enum SymbologyOption { SingleSymbol, GraduatedColor, GraduatedSize, Category }
    public enum SymbolScope { AllFeatures, SelectedFeatures }
    public enum PositionOfArrow { Start, Middle, End }
    public enum SymbolStyle { Shape, Picture, Glyph }
    public enum CustomFeatureFileType { ShapeFile, MapInfoTab }
    public enum CustomMzChartRasterType { Grid, Dfs2 }
    public enum CustomThinkGeoRasterType { GeoTiff, Ecw }

    [Serializable] public class ColorRamp { public Color FromColor { get; set; } = Color.Blue; public Color ToColor { get; set; } = Color.Red; }
    [Serializable] public class GraduatedColorRamp { public ColorRamp ColorRamp { get; set; } = new ColorRamp(); public bool Invert { get; set; } }
    [Serializable] public class SizeRange { public int SizeFrom { get; set; } public int SizeTo { get; set; } }
    [Serializable] public class PointBitmap { public string BitmapName { get; set; } }

    public interface ISymbologyUIControlData { }
    public interface ISymbologyFeatureStyle { FeatureType FeatureType { get; set; } Color FillColor { get; set; } Color OutlineColor { get; set; } int Transparency { get; set; } }
    public interface ISymbologyPointFeatureStyle : ISymbologyFeatureStyle
    {
        double PointSize { get; set; }
        PointSymbolType PointStyle { get; set; }
        int OutlineThickness { get; set; }
        SymbolStyle SymbolStyle { get; set; }
        PointBitmap Bitmap { get; set; }
    }
    public interface ISymbologyPolylineFeatureStyle : ISymbologyFeatureStyle
    {
        LineDashStyle LineStyle { get; set; }
        int LineThickness { get; set; }
        bool DrawDirectionArrow { get; set; }
        PositionOfArrow PositionOfArrow { get; set; }
    }
    public interface ISymbologyPolygonFeatureStyle : ISymbologyFeatureStyle { int LineThickness { get; set; } LineDashStyle OutlineStyle { get; set; } }

    public interface ISymbologyPointDefaultSetting : ISymbologyUIControlData
    {
        IDictionary<SymbologyOption, ISymbologyPointFeatureStyle> PointStyles { get; }
        GraduatedColorRamp GraduatedColorRamp { get; }
        SizeRange GraduatedSizeRange { get; }
    }
    public interface ISymbologyPolylineDefaultSetting : ISymbologyUIControlData
    {
        IDictionary<SymbologyOption, ISymbologyPolylineFeatureStyle> PolylineStyles { get; }
        GraduatedColorRamp GraduatedColorRamp { get; }
        SizeRange GraduatedThicknessRange { get; }
    }
    public interface ISymbologyPolygonDefaultSetting : ISymbologyUIControlData
    {
        IDictionary<SymbologyOption, ISymbologyPolygonFeatureStyle> PolygonStyles { get; }
        GraduatedColorRamp GraduatedColorRamp { get; }
    }
    public interface ISymbologyBasicOptionScope { bool ShowSymbol { get; set; } string SymbolExpression { get; set; } SymbologyOption SymbologyType { get; set; } SymbolScope SymbolScope { get; set; } }
    public interface ISymbologyCategorySetting { ISymbologyFeatureStyle SymbolFeature { get; set; } SymbologyOption SymbolType { get; set; } string Value { get; set; } string Description { get; set; } bool IsOthersStyle { get; set; } }
    public interface ISymbologyCategorySettings { string SymbolField { get; set; } IList<ISymbologyCategorySetting> SpecifiedSymbols { get; } }
    public interface ISymbologyLabel { bool LabelVisible { get; set; } string LabelField { get; set; } int FontSize { get; set; } Color FontColor { get; set; } }

    public interface IFeatureFileLayerSymbology : ISymbologyUIControlData
    {
        bool IsProjFile { get; set; }
        string Projection { get; set; }
        string Title { get; set; }
        string FileName { get; set; }
        CustomFeatureFileType FeatureFileType { get; set; }
        ISymbologyPointFeatureStyle PointSymbology { get; }
        ISymbologyPolylineFeatureStyle PolylineSymbology { get; }
        ISymbologyPolygonFeatureStyle PolygonSymbology { get; }
    }
    public interface IImageLayerSymbology : ISymbologyUIControlData
    {
        bool UseWorldFile { get; set; }
        string Title { get; set; }
        string FileName { get; set; }
        ImageFormat ImageFormat { get; set; }
        double LowerLeftX { get; set; }
        double LowerLeftY { get; set; }
        double UpperRightX { get; set; }
        double UpperRightY { get; set; }
    }
    public interface IThinkGeoRasterProps : ISymbologyUIControlData
    {
        byte R { get; set; }
        byte G { get; set; }
        byte B { get; set; }
        int Transparency { get; set; }
        CustomThinkGeoRasterType ColorRasterType { get; set; }
        string FileName { get; set; }
    }
    public interface IMzChartRasterSymbology : ISymbologyUIControlData
    {
        int ItemNo { get; set; }
        string Title { get; set; }
        string FileName { get; set; }
        ColorPaletteOption ColorPaletteOption { get; set; }
        int Transparency { get; set; }
        string CoordinateSystem { get; set; }
        int ZValueUnitEnum { get; set; }
        CustomMzChartRasterType MzChartRasterType { get; set; }
        MzPalette Palette { get; set; }
    }
}

namespace LANNOLOR.MapSuite.UserControls.Symbology
{
    public interface IMapSuiteSymbology : ISymbologyUIControlData { }

    // Shared part of the result-layer symbologies: options, colour ramp of the values, categories and labels.
    [Serializable]
    public abstract class MapSuiteSymbologyBase : IMapSuiteSymbology, ISymbologyBasicOptionScope, ISymbologyCategorySettings, ISymbologyLabel
    {
        public bool ShowSymbol { get; set; } = true;
        public string SymbolExpression { get; set; } = "";
        public SymbologyOption SymbologyType { get; set; } = SymbologyOption.GraduatedColor;
        public SymbolScope SymbolScope { get; set; }
        public GraduatedColorRamp GraduatedColorRamp { get; } = new GraduatedColorRamp();
        public string SymbolField { get; set; } = "";
        public IList<ISymbologyCategorySetting> SpecifiedSymbols { get; } = new List<ISymbologyCategorySetting>();
        public bool LabelVisible { get; set; } = true;
        public string LabelField { get; set; } = "Value";
        public int FontSize { get; set; } = 8;
        public Color FontColor { get; set; } = Color.Black;
    }

    [Serializable]
    public class MapSuiteSymbologyPoint : MapSuiteSymbologyBase, ISymbologyPointDefaultSetting
    {
        public IDictionary<SymbologyOption, ISymbologyPointFeatureStyle> PointStyles { get; } = new Dictionary<SymbologyOption, ISymbologyPointFeatureStyle> { { SymbologyOption.SingleSymbol, new MockupData.SymbologyFeatureStylePoint() } };
        public SizeRange GraduatedSizeRange { get; } = new SizeRange { SizeFrom = 8, SizeTo = 16 };
    }

    [Serializable]
    public class MapSuiteSymbologyLine : MapSuiteSymbologyBase, ISymbologyPolylineDefaultSetting
    {
        public IDictionary<SymbologyOption, ISymbologyPolylineFeatureStyle> PolylineStyles { get; } = new Dictionary<SymbologyOption, ISymbologyPolylineFeatureStyle> { { SymbologyOption.SingleSymbol, new MockupData.SymbologyFeatureStyleLine() } };
        public SizeRange GraduatedThicknessRange { get; } = new SizeRange { SizeFrom = 2, SizeTo = 6 };
    }

    [Serializable]
    public class MapSuiteSymbologyArea : MapSuiteSymbologyBase, ISymbologyPolygonDefaultSetting
    {
        public IDictionary<SymbologyOption, ISymbologyPolygonFeatureStyle> PolygonStyles { get; } = new Dictionary<SymbologyOption, ISymbologyPolygonFeatureStyle> { { SymbologyOption.SingleSymbol, new MockupData.SymbologyFeatureStyleArea() } };
    }
}

namespace LANNOLOR.MapSuite.UserControls.Symbology.MockupData
{
    [Serializable]
    public abstract class SymbologyFeatureStyle : ISymbologyFeatureStyle
    {
        public FeatureType FeatureType { get; set; }
        public Color FillColor { get; set; } = Color.SteelBlue;
        public Color OutlineColor { get; set; } = Color.Black;
        public int Transparency { get; set; }
    }

    [Serializable]
    public class SymbologyFeatureStylePoint : SymbologyFeatureStyle, ISymbologyPointFeatureStyle
    {
        public SymbologyFeatureStylePoint() { FeatureType = FeatureType.Point; }
        public double PointSize { get; set; } = 8;
        public PointSymbolType PointStyle { get; set; }
        public int OutlineThickness { get; set; } = 1;
        public SymbolStyle SymbolStyle { get; set; }
        public PointBitmap Bitmap { get; set; }
    }

    [Serializable]
    public class SymbologyFeatureStyleLine : SymbologyFeatureStyle, ISymbologyPolylineFeatureStyle
    {
        public SymbologyFeatureStyleLine() { FeatureType = FeatureType.Polyline; }
        public LineDashStyle LineStyle { get; set; }
        public int LineThickness { get; set; } = 2;
        public bool DrawDirectionArrow { get; set; }
        public PositionOfArrow PositionOfArrow { get; set; }
    }

    [Serializable]
    public class SymbologyFeatureStyleArea : SymbologyFeatureStyle, ISymbologyPolygonFeatureStyle
    {
        public SymbologyFeatureStyleArea() { FeatureType = FeatureType.Polygon; }
        public int LineThickness { get; set; } = 1;
        public LineDashStyle OutlineStyle { get; set; }
    }

    [Serializable]
    public class FeatureFileLayerSymbologyData : IFeatureFileLayerSymbology
    {
        public bool IsProjFile { get; set; }
        public string Projection { get; set; } = "";
        public string Title { get; set; } = "";
        public string FileName { get; set; } = "";
        public CustomFeatureFileType FeatureFileType { get; set; }
        public ISymbologyPointFeatureStyle PointSymbology { get; } = new SymbologyFeatureStylePoint();
        public ISymbologyPolylineFeatureStyle PolylineSymbology { get; } = new SymbologyFeatureStyleLine();
        public ISymbologyPolygonFeatureStyle PolygonSymbology { get; } = new SymbologyFeatureStyleArea();
    }

    // A plain image; when UseWorldFile is false and the corners differ it is placed at those map coordinates,
    // otherwise it fills the map view.
    [Serializable]
    public class ImageLayerSymbologyData : IImageLayerSymbology
    {
        public bool UseWorldFile { get; set; }
        public string Title { get; set; } = "";
        public string FileName { get; set; } = "";
        [NonSerialized] ImageFormat _format;
        public ImageFormat ImageFormat { get => _format ?? ImageFormat.Png; set => _format = value; }
        public double LowerLeftX { get; set; }
        public double LowerLeftY { get; set; }
        public double UpperRightX { get; set; }
        public double UpperRightY { get; set; }
    }

    [Serializable]
    public class ThinkGeoRasterSymbologyData : IThinkGeoRasterProps
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public int Transparency { get; set; }
        public CustomThinkGeoRasterType ColorRasterType { get; set; }
        public string FileName { get; set; } = "";
    }

    [Serializable]
    public class MzChartRasterSymbologyData : IMzChartRasterSymbology
    {
        public int ItemNo { get; set; }
        public string Title { get; set; } = "";
        public string FileName { get; set; } = "";
        public ColorPaletteOption ColorPaletteOption { get; set; }
        public int Transparency { get; set; }
        public string CoordinateSystem { get; set; } = "";
        public int ZValueUnitEnum { get; set; }
        public CustomMzChartRasterType MzChartRasterType { get; set; }
        public MzPalette Palette { get; set; } = new MzPalette();
    }
}
