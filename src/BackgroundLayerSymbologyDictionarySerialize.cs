/*
 * Converts a symbology settings object into nested string-keyed dictionaries and back.
 * SerializeSymbologyDictionary tests the object against four interfaces in turn. It writes a
 * "layer_type" category plus a "symbol_basic" dictionary, and feature files add optional point,
 * polyline and polygon sections inside it. DeserailizeSymbology reads the category and asks the
 * CreateBackgroundSymbologyInstance delegate for a fresh object, so that delegate must be assigned
 * first. It then copies each value back with direct casts, so keys and boxed value types must
 * match on both sides.
 */
using LANNOLOR.LayoutIO;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ThinkGeo.MapSuite.Core;
using LANNOLOR.Generic.MikeZero.MzChart;

namespace LANNOLOR.Amelia.ResultView
{
    public class BackgroundLayerSymbologyDictionarySerialize
    {
        #region serialize and desrialize
        /// <summary>
        /// Tests the interfaces in a fixed order, so an object that implements several of them is
        /// written only as the first match. An object that matches none, including null, gives back
        /// an empty dictionary with no "layer_type" key.
        /// </summary>
        public Dictionary<string, object> SerializeSymbologyDictionary(ISymbologyUIControlData uiData)
        {
            Dictionary<string, object> resultDic = new Dictionary<string, object>();
            if (uiData is IFeatureFileLayerSymbology)
            {
                // The category is stored as a boxed enum, and the reader unboxes it with a cast to
                // CustomerLayerCatogary.
                resultDic.Add("layer_type", CustomerLayerCatogary.FeatureFile);
                var featureData = uiData as IFeatureFileLayerSymbology;
                var symbolBasicDic = new Dictionary<string, object>
                                  {
                                      { "read_proj", featureData.IsProjFile},
                                      { "projection", featureData.Projection},
                                      { "title", featureData.Title},
                                      { "file_name", featureData.FileName},
                                      { "file_type", featureData.FeatureFileType}
                                  };
                // Point, polyline and polygon sections go inside "symbol_basic", where the reader
                // looks for them.
                resultDic.Add("symbol_basic", symbolBasicDic);

                // Each geometry section is added only when its symbology is non-null, which is why
                // the reader checks with ContainsKey before reading a section.
                if (featureData.PointSymbology != null)
                {
                    var pointSymbol = featureData.PointSymbology;
                    var symbolPointDic = new Dictionary<string, object>
                                     {
                                         { "feature_type", pointSymbol.FeatureType},
                                         { "fill_color", pointSymbol.FillColor},
                                         { "outline_color", pointSymbol.OutlineColor},
                                         { "point_size", pointSymbol.PointSize},
                                         { "point_style", pointSymbol.PointStyle},
                                         { "outline_thickness", pointSymbol.OutlineThickness},
                                         { "layer_transparency", pointSymbol.Transparency},
                                         { "symbol_style", pointSymbol.SymbolStyle},
                                     };
                    symbolBasicDic.Add("symbol_point", symbolPointDic);
                }
                #region polyline
                if (featureData.PolylineSymbology != null)
                {
                    var polylineSymbol = featureData.PolylineSymbology;
                    // The polyline FillColor is stored under "symbol_color" rather than
                    // "fill_color", and the reader maps it back from that key.
                    var symbolPolyLineDic = new Dictionary<string, object>
                                      {
                                          { "feature_type", polylineSymbol.FeatureType},
                                          { "symbol_color", polylineSymbol.FillColor},
                                          { "outline_color", polylineSymbol.OutlineColor},
                                          { "line_style", polylineSymbol.LineStyle},
                                          { "line_thickness", polylineSymbol.LineThickness},
                                          { "draw_arrow", polylineSymbol.DrawDirectionArrow},
                                          { "arrow_postion", polylineSymbol.PositionOfArrow},
                                          { "layer_transparency", polylineSymbol.Transparency},
                                      };
                    symbolBasicDic.Add("symbol_polyline", symbolPolyLineDic);
                }
                #endregion
                if (featureData.PolygonSymbology != null)
                {
                    var polygonSymbol = featureData.PolygonSymbology;
                    var symbolPolygonDic = new Dictionary<string, object>
                                  {
                                      { "feature_type", polygonSymbol.FeatureType},
                                      { "fill_color", polygonSymbol.FillColor},
                                      { "outline_color", polygonSymbol.OutlineColor},
                                      { "line_thickness", polygonSymbol.LineThickness},
                                      { "outline_style", polygonSymbol.OutlineStyle},
                                      { "layer_transparency", polygonSymbol.Transparency},
                                  };
                    symbolBasicDic.Add("symbol_polygon", symbolPolygonDic);
                }
            }
            else if (uiData is IImageLayerSymbology)
            {
                resultDic.Add("layer_type", CustomerLayerCatogary.RasterFile);
                var dataProp = uiData as IImageLayerSymbology;
                // "read_proj" here holds UseWorldFile, not a projection flag; the reader puts it
                // back into UseWorldFile.
                var symbolBasicDic = new Dictionary<string, object>()
                                    {
                                        { "read_proj", dataProp.UseWorldFile},
                                        { "title", dataProp.Title},
                                        { "file_name", dataProp.FileName},
                                        { "image_format", dataProp.ImageFormat.Guid.ToString()}, 
                                        { "left_lx",dataProp.LowerLeftX},
                                        { "left_ly",dataProp.LowerLeftY},
                                        { "right_ux",dataProp.UpperRightX},
                                        { "right_uy",dataProp.UpperRightY}
                                    };
                resultDic.Add("symbol_basic", symbolBasicDic);
            }
            else if(uiData is IThinkGeoRasterProps)
            {
                resultDic.Add("layer_type", CustomerLayerCatogary.ColorRaster);

                var dataProp = uiData as IThinkGeoRasterProps;
                var symbolBasicDic = new Dictionary<string, object>()
                                    {
                                        { "color",Color.FromArgb(dataProp.R,dataProp.G,dataProp.B)},
                                        { "raster_type", dataProp.ColorRasterType}, 
                                        { "transparency",dataProp.Transparency},
                                        { "file_name", dataProp.FileName??string.Empty}
                                    };
                resultDic.Add("symbol_basic", symbolBasicDic);
            }
            else if (uiData is IMzChartRasterSymbology)
            {
                resultDic.Add("layer_type", CustomerLayerCatogary.MzChartRaster);

                var mzProps = uiData as IMzChartRasterSymbology;
                // Null Title, FileName and CoordinateSystem are stored as empty strings, so the
                // reader's string casts get text back instead of null.
                var symbolBasicDic = new Dictionary<string, object>()
                                    {
                                        { "item_no",mzProps.ItemNo},
                                        { "title",mzProps.Title??string.Empty}, 
                                        { "file_name",mzProps.FileName??string.Empty}, 
                                        { "palette_option",mzProps.ColorPaletteOption},
                                        { "transparency", mzProps.Transparency},
                                        { "coordinate", mzProps.CoordinateSystem ?? string.Empty},
                                        { "z_unit",mzProps.ZValueUnitEnum},
                                        { "raster_type",mzProps.MzChartRasterType}
                                    };
                // The palette object is wrapped in a DictionaryPfsNode together with two method
                // names. The reader gets it back through the node's Instance property.
                DictionaryPfsNode dicPalette = new DictionaryPfsNode(mzProps.Palette, "ReadPaletteFromPfs", "WritePaletteToPfs");
                symbolBasicDic.Add("mzpalette", dicPalette);
                resultDic.Add("symbol_basic", symbolBasicDic);
            }
            return resultDic;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="symbolProps">符号数据字典</param>
        public ISymbologyUIControlData DeserailizeSymbology(Dictionary<string, object> symbolProps)
        {
            // The indexer throws KeyNotFoundException when "layer_type" is missing. The empty
            // dictionary that the serializer returns for an unmatched object is one such case.
            var layerCatogary = (CustomerLayerCatogary)symbolProps["layer_type"];
            // The geometry sections are looked up in this inner dictionary, where the serializer
            // puts them.
            var symbolDic = symbolProps["symbol_basic"] as Dictionary<string, object>;

            // The delegate supplies an object already of the right interface for the category.
            // Invoking it while it is unassigned throws, and a null result ends the method with
            // null.
            var result = CreateBackgroundSymbologyInstance(layerCatogary);
            if (result == null)
            {
                return null;
            }
            // NoLayer, and any category with no case, returns the delegate's object unchanged.
            switch (layerCatogary)
            {
                case CustomerLayerCatogary.FeatureFile:
                    var featureResult = result as IFeatureFileLayerSymbology;
                    // If "symbol_basic" is missing or is not a Dictionary<string, object>,
                    // symbolDic is null and the object stays as the delegate created it.
                    if (featureResult != null && symbolDic != null)
                    {
                        // These are unboxing casts, so a missing key throws KeyNotFoundException
                        // and a value boxed as another type throws InvalidCastException.
                        featureResult.IsProjFile = (bool)symbolDic["read_proj"];
                        featureResult.Projection = (string)symbolDic["projection"];
                        featureResult.Title = (string)symbolDic["title"];
                        featureResult.FileName = (string)symbolDic["file_name"];
                        featureResult.FeatureFileType = (CustomFeatureFileType)symbolDic["file_type"];

                        if (symbolDic.ContainsKey("symbol_point"))
                        {
                            var pointDic = symbolDic["symbol_point"] as Dictionary<string, object>;
                            // Values are written into the sub-objects that the created instance
                            // already holds; no new symbology objects are created here.
                            var symbol = featureResult.PointSymbology;
                            if (pointDic != null)
                            {
                                symbol.FeatureType = (FeatureType)pointDic["feature_type"];
                                symbol.FillColor = (Color)pointDic["fill_color"];
                                symbol.OutlineColor = (Color)pointDic["outline_color"];
                                // Unboxing requires the stored value to be a boxed double, which
                                // is then narrowed to float; a boxed float here would throw
                                // InvalidCastException.
                                symbol.PointSize = (float)(double)pointDic["point_size"];
                                symbol.PointStyle = (PointSymbolType)pointDic["point_style"];
                                symbol.OutlineThickness = (int)pointDic["outline_thickness"];
                                symbol.Transparency = (int)pointDic["layer_transparency"];
                                symbol.SymbolStyle = (SymbolStyle)pointDic["symbol_style"];
                            }
                        }

                        if (symbolDic.ContainsKey("symbol_polyline"))
                        {
                            var lineDic = symbolDic["symbol_polyline"] as Dictionary<string, object>;
                            var symbol = featureResult.PolylineSymbology;
                            // A polyline section is applied only when both the target symbology
                            // and the section dictionary exist; otherwise the defaults set by the
                            // delegate remain.
                            if (symbol != null && lineDic != null)
                            {
                                // Reads back the FillColor that the serializer stored under
                                // "symbol_color".
                                symbol.FillColor = (Color)lineDic["symbol_color"];
                                symbol.OutlineColor = (Color)lineDic["outline_color"];
                                symbol.LineStyle = (LineDashStyle)lineDic["line_style"];
                                symbol.LineThickness = (int)lineDic["line_thickness"];
                                symbol.DrawDirectionArrow = (bool)lineDic["draw_arrow"];
                                // The key spelling "arrow_postion" must match the one used when
                                // writing.
                                symbol.PositionOfArrow = (PositionOfArrow)lineDic["arrow_postion"];
                                symbol.Transparency = (int)lineDic["layer_transparency"];
                                symbol.FeatureType = (FeatureType)lineDic["feature_type"];
                            }
                        }

                        if (symbolDic.ContainsKey("symbol_polygon"))
                        {
                            var polygonDic = symbolDic["symbol_polygon"] as Dictionary<string, object>;
                            var symbol = featureResult.PolygonSymbology;
                            // As with polylines, the section is skipped unless both the target and
                            // the dictionary exist.
                            if (symbol != null && polygonDic != null)
                            {
                                symbol.FeatureType = (FeatureType)polygonDic["feature_type"];
                                symbol.FillColor = (Color)polygonDic["fill_color"];
                                symbol.OutlineColor = (Color)polygonDic["outline_color"];
                                symbol.OutlineStyle = (LineDashStyle)polygonDic["outline_style"];
                                symbol.LineThickness = (int)polygonDic["line_thickness"];
                                symbol.Transparency = (int)polygonDic["layer_transparency"];
                            }
                        }
                    }
                    break;
                case CustomerLayerCatogary.RasterFile:
                    var imageResult = result as IImageLayerSymbology;
                    if (imageResult != null && symbolDic != null)
                    {
                        imageResult.UseWorldFile = (bool)symbolDic["read_proj"];
                        imageResult.Title = (string)symbolDic["title"];
                        imageResult.FileName = (string)symbolDic["file_name"];
                        // Guid.Parse throws FormatException if the stored text is not a valid Guid
                        // string.
                        imageResult.ImageFormat = new ImageFormat(Guid.Parse((string)symbolDic["image_format"]));
                        imageResult.LowerLeftX = (double)symbolDic["left_lx"];
                        imageResult.LowerLeftY = (double)symbolDic["left_ly"];
                        imageResult.UpperRightX = (double)symbolDic["right_ux"];
                        imageResult.UpperRightY = (double)symbolDic["right_uy"];
                    }
                    break;
                case CustomerLayerCatogary.MzChartRaster:
                    var mzResult = result as IMzChartRasterSymbology;
                    if (mzResult != null && symbolDic != null)
                    {
                        // The serializer stores empty strings for null text, so these casts get ""
                        // after a round trip.
                        mzResult.CoordinateSystem = (string)symbolDic["coordinate"];
                        mzResult.ZValueUnitEnum = (int)symbolDic["z_unit"];
                        mzResult.ItemNo = (int)symbolDic["item_no"];
                        mzResult.Title = (string)symbolDic["title"];
                        mzResult.FileName = (string)symbolDic["file_name"];
                        mzResult.ColorPaletteOption = (ColorPaletteOption)symbolDic["palette_option"];
                        mzResult.Transparency = (int)symbolDic["transparency"];
                        mzResult.MzChartRasterType=(CustomMzChartRasterType)symbolDic["raster_type"];
                        // The "mzpalette" entry must exist, or the indexer throws. If it is not a
                        // DictionaryPfsNode, the palette created by the delegate is kept.
                        var paletteDic = symbolDic["mzpalette"] as DictionaryPfsNode;
                        if (paletteDic != null)
                        {
                            // The as-cast gives null when the node's Instance is not an MzPalette,
                            // and Palette is then set to null.
                            mzResult.Palette = paletteDic.Instance as MzPalette;
                        }
                    }
                    break;
                case CustomerLayerCatogary.ColorRaster:
                    var rasterResult = result as IThinkGeoRasterProps;
                    if (rasterResult != null && symbolDic != null)
                    {
                        // Only the three color channels are copied back; the alpha of the stored
                        // Color is ignored.
                        var rgb = (Color)symbolDic["color"];
                        rasterResult.R = rgb.R;
                        rasterResult.G = rgb.G;
                        rasterResult.B = rgb.B;
                        rasterResult.Transparency = (int)symbolDic["transparency"];
                        rasterResult.ColorRasterType = (CustomThinkGeoRasterType)symbolDic["raster_type"];
                        rasterResult.FileName = (string)symbolDic["file_name"];
                    }
                    break;
                case CustomerLayerCatogary.NoLayer:
                    break;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// 创建符号化对象实例
        /// </summary>
        public Func<CustomerLayerCatogary, ISymbologyUIControlData> CreateBackgroundSymbologyInstance;
    }
}
