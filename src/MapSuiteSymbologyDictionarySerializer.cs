/*
 * Turns a symbology settings object into a tree of nested string-keyed dictionaries, and rebuilds
 * such an object from that tree. GetSymbologyAllProperties writes a top-level dictionary holding
 * feature_type and then the symbol_options, default_settings, category_settings and labeling
 * sections, passing each per-geometry style to _GetFeatureStyleProperties.
 * DeserializeSymbologyAllPartProperties walks the same keys in the other direction. It creates
 * fresh objects through the two public factory delegates and fills every style through
 * _DeserializeFeatureStyle. Writer and reader share only the key strings, the 1-based numbered
 * keys and the boxed value types. A change to any key or value type must therefore be made on both
 * sides together.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using System.Drawing;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Amelia.ResultView
{
    /// <summary>
    /// Has no state besides the two factory delegates, so one instance can serialize any number of
    /// objects; deserializing needs both delegates assigned first.
    /// </summary>
    public class MapSuiteSymbologyDictionarySerializer
    {
        /// <summary>
        /// Factory that the reader calls with the stored feature_type to get an empty style object
        /// to fill. It must be assigned before deserializing, because invoking an unassigned
        /// delegate throws NullReferenceException. If it returns an object without the interface
        /// matching that type, the style is returned unfilled.
        /// </summary>
        public Func<FeatureType, ISymbologyFeatureStyle> CreateFeatureStyleInstance;
        /// <summary>
        /// Factory for the top-level object in DeserializeSymbologyAllPartProperties. Which
        /// sections get restored depends on the interfaces its result implements, not on which
        /// sections the dictionary holds.
        /// </summary>
        public Func<FeatureType, ISymbologyUIControlData> CreateSymbologyDataInstance;

        #region private methods

        /// <summary>
        /// Flattens one feature style into a dictionary whose key set depends on the geometry. The
        /// interfaces are tested in the order point, polyline, polygon, so for a style implementing
        /// several the first match wins. A null style, or one implementing none of the three,
        /// yields an empty dictionary, and the reader rejects that because it indexes feature_type
        /// directly.
        /// </summary>
        private Dictionary<string, object> _GetFeatureStyleProperties(ISymbologyFeatureStyle featureStyle)
        {
            var featureStyleSettingDict = new Dictionary<string, object>();

            if (featureStyle is ISymbologyPointFeatureStyle)
            {
                var pointFeatureStyle = featureStyle as ISymbologyPointFeatureStyle;
                // feature_type is written for every geometry because _DeserializeFeatureStyle
                // reads it first to choose both the factory call and the switch branch.
                featureStyleSettingDict.Add("feature_type", pointFeatureStyle.FeatureType);
                // Values are stored boxed as their property types, and the reader unboxes them
                // with exact casts: point_size as double, thickness and transparency as int. An
                // unboxing cast only succeeds for the exact boxed type, so these property types
                // must match those casts.
                featureStyleSettingDict.Add("fill_color", pointFeatureStyle.FillColor);
                featureStyleSettingDict.Add("outline_color", pointFeatureStyle.OutlineColor);
                featureStyleSettingDict.Add("point_size", pointFeatureStyle.PointSize);
                featureStyleSettingDict.Add("point_style", pointFeatureStyle.PointStyle);
                featureStyleSettingDict.Add("outline_thickness", pointFeatureStyle.OutlineThickness);
                featureStyleSettingDict.Add("layer_transparency", pointFeatureStyle.Transparency);
                featureStyleSettingDict.Add("symbol_style", pointFeatureStyle.SymbolStyle);
                // The bitmap is only written when present, and the reader never reads "bitmap", so
                // it is not restored.
                if (pointFeatureStyle.Bitmap != null)
                    featureStyleSettingDict.Add("bitmap", pointFeatureStyle.Bitmap.BitmapName ?? string.Empty);
            }
            else if (featureStyle is ISymbologyPolylineFeatureStyle)
            {
                var lineFeatureStyle = featureStyle as ISymbologyPolylineFeatureStyle;
                featureStyleSettingDict.Add("feature_type", lineFeatureStyle.FeatureType);
                // The polyline fill colour is stored under symbol_color, not fill_color, and the
                // reader looks it up under that same name.
                featureStyleSettingDict.Add("symbol_color", lineFeatureStyle.FillColor);
                featureStyleSettingDict.Add("outline_color", lineFeatureStyle.OutlineColor);
                featureStyleSettingDict.Add("line_style", lineFeatureStyle.LineStyle);
                featureStyleSettingDict.Add("line_thickness", lineFeatureStyle.LineThickness);
                featureStyleSettingDict.Add("draw_arrow", lineFeatureStyle.DrawDirectionArrow);
                // The key is spelled arrow_postion on both sides. Renaming it here alone makes the
                // reader throw KeyNotFoundException.
                featureStyleSettingDict.Add("arrow_postion", lineFeatureStyle.PositionOfArrow);
                featureStyleSettingDict.Add("layer_transparency", lineFeatureStyle.Transparency);
            }
            else if (featureStyle is ISymbologyPolygonFeatureStyle)
            {
                var polygonFeatureStyle = featureStyle as ISymbologyPolygonFeatureStyle;
                featureStyleSettingDict.Add("feature_type", polygonFeatureStyle.FeatureType);
                featureStyleSettingDict.Add("fill_color", polygonFeatureStyle.FillColor);
                featureStyleSettingDict.Add("outline_color", polygonFeatureStyle.OutlineColor);
                featureStyleSettingDict.Add("line_thickness", polygonFeatureStyle.LineThickness);
                // Polygons store their boundary dash style as outline_style, while polylines use
                // line_style; the reader unboxes both as LineDashStyle.
                featureStyleSettingDict.Add("outline_style", polygonFeatureStyle.OutlineStyle);
                featureStyleSettingDict.Add("layer_transparency", polygonFeatureStyle.Transparency);
            }
            return featureStyleSettingDict;
        }

        /// <summary>
        /// Builds the default_settings section. default_no holds the style count, and each style
        /// goes under default_setting_1 to default_setting_N with its symbology_type key and a
        /// nested feature_style. For two point styles the result holds default_no = 2,
        /// default_setting_1 and default_setting_2. An object implementing none of the three
        /// default-setting interfaces gives an empty dictionary.
        /// </summary>
        private Dictionary<string, object> _GetFeatureClassDefaultSettingProperties(ISymbologyUIControlData symbologyDefaultSetting)
        {
            var defaultSettingDict = new Dictionary<string, object>();
            if (symbologyDefaultSetting is ISymbologyPointDefaultSetting)
            {
                var defaultSetting = symbologyDefaultSetting as ISymbologyPointDefaultSetting;
                // Numbering starts at 1 to match the reader, which builds key i + 1 for i counting
                // from 0.
                int index = 1;
                // The count is written before the loop, and the reader trusts it as the exact
                // number of default_setting_ keys to look up.
                defaultSettingDict.Add("default_no", defaultSetting.PointStyles.Count);
                foreach (var pointStyle in defaultSetting.PointStyles)
                {
                    var key = string.Format("default_setting_{0}", index++);

                    // Each entry pairs the collection key (a SymbologyOption on the reader side)
                    // with the flattened style, so the reader can add them back as a key and
                    // value.
                    var settingDict = new Dictionary<string, object>()
                    {
                        {"symbology_type", pointStyle.Key},
                        {"feature_style", _GetFeatureStyleProperties(pointStyle.Value)}
                    };

                    defaultSettingDict.Add(key, settingDict);
                }

                // "color_range" is only added when a ramp exists; the reader treats it as optional.
                if (defaultSetting.GraduatedColorRamp != null)
                {
                    // Stores the ramp's two end colours and its invert flag. The reader writes
                    // these into the GraduatedColorRamp that already exists on the new object and
                    // does not create one.
                    var colorRangeDict = new Dictionary<string, object>()
                    {
                        {"color_from", defaultSetting.GraduatedColorRamp.ColorRamp.FromColor},
                        {"color_to", defaultSetting.GraduatedColorRamp.ColorRamp.ToColor},
                        {"invert", defaultSetting.GraduatedColorRamp.Invert}
                    };
                    defaultSettingDict.Add("color_range", colorRangeDict);
                }

                // The same applies to "size_range": it is written only when present.
                if (defaultSetting.GraduatedSizeRange != null)
                {
                    var sizeRangeDict = new Dictionary<string, object>()
                    {
                        {"size_from", defaultSetting.GraduatedSizeRange.SizeFrom},
                        {"size_to", defaultSetting.GraduatedSizeRange.SizeTo}
                    };
                    defaultSettingDict.Add("size_range", sizeRangeDict);
                }
            }
            else if (symbologyDefaultSetting is ISymbologyPolylineDefaultSetting)
            {
                // Polyline branch with the same numbered layout as the point branch.
                var defaultSetting = symbologyDefaultSetting as ISymbologyPolylineDefaultSetting;
                int index = 1;
                defaultSettingDict.Add("default_no", defaultSetting.PolylineStyles.Count);
                foreach (var polylineStyle in defaultSetting.PolylineStyles)
                {
                    var key = string.Format("default_setting_{0}", index++);

                    var settingDict = new Dictionary<string, object>()
                    {
                        {"symbology_type", polylineStyle.Key},
                        {"feature_style", _GetFeatureStyleProperties(polylineStyle.Value)}
                    };

                    defaultSettingDict.Add(key, settingDict);
                }
                if (defaultSetting.GraduatedColorRamp != null)
                {
                    var colorRangeDict = new Dictionary<string, object>()
                    {
                        {"color_from", defaultSetting.GraduatedColorRamp.ColorRamp.FromColor},
                        {"color_to", defaultSetting.GraduatedColorRamp.ColorRamp.ToColor},
                        {"invert", defaultSetting.GraduatedColorRamp.Invert}
                    };
                    defaultSettingDict.Add("color_range", colorRangeDict);
                }

                // For polylines, size_range holds the thickness range. It uses the same size_from
                // and size_to keys as points and is restored into GraduatedThicknessRange.
                if (defaultSetting.GraduatedThicknessRange != null)
                {
                    var sizeRangeDict = new Dictionary<string, object>()
                    {
                        {"size_from", defaultSetting.GraduatedThicknessRange.SizeFrom},
                        {"size_to", defaultSetting.GraduatedThicknessRange.SizeTo}
                    };
                    defaultSettingDict.Add("size_range", sizeRangeDict);
                }
            }
            else if (symbologyDefaultSetting is ISymbologyPolygonDefaultSetting)
            {
                // Polygons write only their styles and an optional color_range, with no
                // size_range; the polygon branch of the reader reads exactly these.
                var defaultSetting = symbologyDefaultSetting as ISymbologyPolygonDefaultSetting;
                int index = 1;
                defaultSettingDict.Add("default_no", defaultSetting.PolygonStyles.Count);
                foreach (var polyStyle in defaultSetting.PolygonStyles)
                {
                    var key = string.Format("default_setting_{0}", index++);

                    var settingDict = new Dictionary<string, object>()
                    {
                        {"symbology_type", polyStyle.Key},
                        {"feature_style", _GetFeatureStyleProperties(polyStyle.Value)}
                    };

                    defaultSettingDict.Add(key, settingDict);
                }

                if (defaultSetting.GraduatedColorRamp != null)
                {
                    var colorRangeDict = new Dictionary<string, object>()
                    {
                        {"color_from", defaultSetting.GraduatedColorRamp.ColorRamp.FromColor},
                        {"color_to", defaultSetting.GraduatedColorRamp.ColorRamp.ToColor},
                        {"invert", defaultSetting.GraduatedColorRamp.Invert}
                    };
                    defaultSettingDict.Add("color_range", colorRangeDict);
                }
            }
            return defaultSettingDict;
        }

        #endregion

        /// <summary>
        /// Serializes the whole symbology object. Each section is included only when the object
        /// implements the matching interface, except default_settings, which is always present even
        /// if empty. Once the reader's fresh object implements the matching interface, it indexes
        /// symbol_options, category_settings and labeling directly. A section missing at that point
        /// throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, object> GetSymbologyAllProperties(ISymbologyUIControlData mapSuiteSymbology)
        {
            var allSymbolyDict = new Dictionary<string, object>();

            // To save feature type
            var featureType = mapSuiteSymbology is ISymbologyPointDefaultSetting ? FeatureType.Point :
                                    mapSuiteSymbology is ISymbologyPolylineDefaultSetting ? FeatureType.Polyline :
                                    mapSuiteSymbology is ISymbologyPolygonDefaultSetting ? FeatureType.Polygon : FeatureType.None;
            // The reader passes this value to CreateSymbologyDataInstance, so it decides which
            // concrete type is rebuilt; an object implementing no default-setting interface is
            // stored as FeatureType.None.
            allSymbolyDict.Add("feature_type", featureType);

            // To save basic symbolization options
            if (mapSuiteSymbology is ISymbologyBasicOptionScope)
            {
                var basicSymbology = mapSuiteSymbology as ISymbologyBasicOptionScope;
              
                // These are the object-level options. The reader unboxes show_symbol as bool,
                // expression as string, symbology_type as SymbologyOption and symbol_scope as
                // SymbolScope.
                var symbologyDict = new Dictionary<string, object>()
                {
                    {"show_symbol", basicSymbology.ShowSymbol},
                    {"expression", basicSymbology.SymbolExpression},
                    {"symbology_type", basicSymbology.SymbologyType},
                    {"symbol_scope", basicSymbology.SymbolScope},
                };
                allSymbolyDict.Add("symbol_options", symbologyDict);
            }

            // To Save default setting parameters
            allSymbolyDict.Add("default_settings", _GetFeatureClassDefaultSettingProperties(mapSuiteSymbology));

            // To Save class settings if has. 
            var mapClassSymbology = mapSuiteSymbology as ISymbologyCategorySettings;
            if (mapClassSymbology != null)
            {
                var classifySettings = new Dictionary<string, object>();
                // A null or empty symbol field is stored as an empty string, so the reader's
                // string cast never sees null here.
                var symbolField = string.IsNullOrEmpty(mapClassSymbology.SymbolField) ? string.Empty : mapClassSymbology.SymbolField;
                classifySettings.Add("symbol_field", symbolField);

                // When SpecifiedSymbols is null, "classify_no" is left out, and the reader then
                // restores no categories.
                if (mapClassSymbology.SpecifiedSymbols != null)
                {
                    classifySettings.Add("classify_no", mapClassSymbology.SpecifiedSymbols.Count);

                    // Categories keep list order: entry i is stored under category_setting_{i+1},
                    // so the third entry becomes category_setting_3. The reader appends them back
                    // in that same order.
                    for (int i = 0; i < mapClassSymbology.SpecifiedSymbols.Count; i++)
                    {
                        var key = string.Format("category_setting_{0}", i + 1);
                        var categorySetting = mapClassSymbology.SpecifiedSymbols[i];

                        // The reader casts break_value and description to string and
                        // is_others_style to bool, so these category properties must box to those
                        // types.
                        var settingProps = new Dictionary<string, object>()
                        {
                            {"feature_style", _GetFeatureStyleProperties(categorySetting.SymbolFeature)},
                            {"symbology_type", categorySetting.SymbolType},
                            {"break_value", categorySetting.Value},
                            {"description", categorySetting.Description},
                            {"is_others_style", categorySetting.IsOthersStyle},
                        };

                        classifySettings.Add(key, settingProps);
                    }
                }
                allSymbolyDict.Add("category_settings", classifySettings);
            }

            // To save label setting
            var labelSetting = mapSuiteSymbology as ISymbologyLabel;
            if (labelSetting != null)
            {
                // The label field gets the same null-to-empty treatment as the symbol field;
                // fontsize is read back as int and fontcolor as Color.
                var labelSettings = new Dictionary<string, object>()
                {
                    {"showlabel", labelSetting.LabelVisible},
                    {"labelfield",string.IsNullOrEmpty(labelSetting.LabelField) ? string.Empty: labelSetting.LabelField},
                    {"fontsize", labelSetting.FontSize},
                    {"fontcolor", labelSetting.FontColor},
                };
                allSymbolyDict.Add("labeling", labelSettings);
            }
            return allSymbolyDict;
        }

        #region deserializer

        /// <summary>
        /// Rebuilds one feature style. It reads feature_type, asks CreateFeatureStyleInstance for
        /// an instance, then fills that instance from the keys _GetFeatureStyleProperties wrote for
        /// the geometry. A null dictionary throws ArgumentNullException. A type other than the
        /// three geometries returns the factory's instance untouched, and keys the writer never
        /// stores keep whatever the factory set.
        /// </summary>
        private ISymbologyFeatureStyle _DeserializeFeatureStyle(Dictionary<string, object> featureStyleProps)
        {
            if (featureStyleProps == null)
                throw new ArgumentNullException("featureStyleProps");

            // Unboxing to FeatureType needs the value to be a boxed FeatureType or its underlying
            // integer type; anything else throws InvalidCastException.
            var featureType = (FeatureType)featureStyleProps["feature_type"];
         
            var featureStyle = CreateFeatureStyleInstance(featureType);

            switch (featureType)
            {
                case FeatureType.Point:
                    {
                        // All point keys are read before the interface check, so a missing key or
                        // a wrongly boxed value throws even when the factory result is not a point
                        // style.
                        var fillColor = (Color)featureStyleProps["fill_color"];
                        var outlineColor = (Color)featureStyleProps["outline_color"];
                        var pointSize = (double)featureStyleProps["point_size"];
                        var pointStyle = (PointSymbolType)featureStyleProps["point_style"];
                        var outlineThickNess = (int)featureStyleProps["outline_thickness"];
                        var transparency = (int)featureStyleProps["layer_transparency"];
                        var symbolStyle = (SymbolStyle)featureStyleProps["symbol_style"];

                        if (featureStyle is ISymbologyPointFeatureStyle)
                        {
                            var pointStyleInstance = featureStyle as ISymbologyPointFeatureStyle;
                            pointStyleInstance.FillColor = fillColor;
                            pointStyleInstance.OutlineColor = outlineColor;
                            pointStyleInstance.PointSize = pointSize;
                            pointStyleInstance.PointStyle = pointStyle;      // Style 
                            pointStyleInstance.OutlineThickness = outlineThickNess;
                            pointStyleInstance.Transparency = transparency;
                            pointStyleInstance.SymbolStyle = symbolStyle;
                        }
                    }
                    break;
                case FeatureType.Polyline:
                    {
                        // As with points, every polyline key is read before the interface check,
                        // so all seven must be present with matching boxed types.
                        var symbolColor = (Color)featureStyleProps["symbol_color"];
                        var outlineColor = (Color)featureStyleProps["outline_color"];
                        var drawArrow = (bool)featureStyleProps["draw_arrow"];
                        var arrowPosition = (PositionOfArrow)featureStyleProps["arrow_postion"];
                        var lineStyle = (LineDashStyle)featureStyleProps["line_style"];
                        var lineThickNess = (int)featureStyleProps["line_thickness"];
                        var transparency = (int)featureStyleProps["layer_transparency"];


                        if (featureStyle is ISymbologyPolylineFeatureStyle)
                        {
                            var lineStyleClass = featureStyle as ISymbologyPolylineFeatureStyle;

                            lineStyleClass.FillColor = symbolColor;        // Symbol Color
                            lineStyleClass.OutlineColor = outlineColor;    // OutlineColor
                            lineStyleClass.DrawDirectionArrow = drawArrow;       // Draw direction arrow 
                            lineStyleClass.PositionOfArrow = arrowPosition;    // Position of Arrow                    
                            lineStyleClass.LineStyle = lineStyle;  // Line Style
                            lineStyleClass.LineThickness = lineThickNess;   // Line Size
                            lineStyleClass.Transparency = transparency;
                        }
                    }
                    break;
                case FeatureType.Polygon:
                    {
                        // Unlike the point and polyline branches, polygon keys are read only
                        // inside the interface check, so a non-polygon instance comes back without
                        // the dictionary being read.
                        if (featureStyle is ISymbologyPolygonFeatureStyle)
                        {
                            var fillColor = (Color)featureStyleProps["fill_color"];
                            var outlineColor = (Color)featureStyleProps["outline_color"];
                            var lineStyle = (LineDashStyle)featureStyleProps["outline_style"];
                            var lineThickNess = (int)featureStyleProps["line_thickness"];
                            var transparency = (int)featureStyleProps["layer_transparency"];
                            
                            var regionStyle = featureStyle as ISymbologyPolygonFeatureStyle;

                            regionStyle.FillColor = fillColor;             // Symbol Fill Color
                            regionStyle.OutlineColor = outlineColor;         // OutlineColor
                            regionStyle.OutlineStyle = lineStyle;  // Boundary Style
                            regionStyle.LineThickness = lineThickNess;
                            regionStyle.Transparency = transparency;
                        }
                    }
                    break;
            }

            return featureStyle;
        }

        /// <summary>
        /// Rebuilds a symbology object from a dictionary made by GetSymbologyAllProperties. Each
        /// section is restored only when the factory's instance implements the matching interface,
        /// and that section's key must then exist; a value that is not a dictionary is skipped.
        /// Style collections and the category list are cleared before loading, so they hold only
        /// the stored entries, not the factory's defaults.
        /// </summary>
        public ISymbologyUIControlData DeserializeSymbologyAllPartProperties(Dictionary<string, object> symbologyProps)
        {
            // symbologyProps must contain feature_type. The dictionary indexer throws
            // KeyNotFoundException for this and for every later key read without a ContainsKey
            // check.
            var featureType = (FeatureType)symbologyProps["feature_type"];
            var mapSuiteSymbology = CreateSymbologyDataInstance(featureType);

            var basicOptionScope = mapSuiteSymbology as ISymbologyBasicOptionScope;

            if (basicOptionScope != null)
            {
                // The as cast yields null for a value that is not a dictionary, and the block then
                // leaves the factory's options as they are.
                var symbolOptionDict = symbologyProps["symbol_options"] as Dictionary<string, object>;
                if (symbolOptionDict != null)
                {
                    basicOptionScope.ShowSymbol = (bool)symbolOptionDict["show_symbol"];
                    basicOptionScope.SymbolExpression = (string)symbolOptionDict["expression"];
                    basicOptionScope.SymbologyType = (SymbologyOption)symbolOptionDict["symbology_type"];
                    basicOptionScope.SymbolScope = (SymbolScope)symbolOptionDict["symbol_scope"];
                }
            }

            if (mapSuiteSymbology is ISymbologyPointDefaultSetting)
            {
                var defaultSetting = mapSuiteSymbology as ISymbologyPointDefaultSetting;
                var defaultSettingDict = symbologyProps["default_settings"] as Dictionary<string, object>;
                if (defaultSettingDict != null)
                {
                    var defaultNo = (int)defaultSettingDict["default_no"];

                    // Clearing first makes the restored styles replace the factory's defaults
                    // instead of merging with them.
                    defaultSetting.PointStyles.Clear();

                    // Loops default_no times over 1-based keys: with default_no = 3 it reads
                    // default_setting_1 to default_setting_3. A missing key throws, while an entry
                    // that is not a dictionary is skipped.
                    for (int i = 0; i < defaultNo; i++)
                    {
                        var key = string.Format("default_setting_{0}", i + 1);
                        var settingDict = defaultSettingDict[key] as Dictionary<string, object>;

                        if (settingDict == null)
                            continue;

                        var pointStyleType = (SymbologyOption)settingDict["symbology_type"];

                        var featurestyleDict = settingDict["feature_style"] as Dictionary<string, object>;
                        // The rebuilt style is cast with as, so a stored style of another geometry
                        // is added as null.
                        defaultSetting.PointStyles.Add(pointStyleType, _DeserializeFeatureStyle(featurestyleDict) as ISymbologyPointFeatureStyle);
                    }

                    // ContainsKey guards these optional sections because the writer leaves them
                    // out when the ramp or range is null.
                    var colorRangeDict = defaultSettingDict.ContainsKey("color_range") ? defaultSettingDict["color_range"] as Dictionary<string, object> : null;
                    if (colorRangeDict != null)
                    {
                        // Writes into the GraduatedColorRamp already on the new object rather than
                        // replacing it.
                        defaultSetting.GraduatedColorRamp.ColorRamp.FromColor = (Color)colorRangeDict["color_from"];
                        defaultSetting.GraduatedColorRamp.ColorRamp.ToColor = (Color)colorRangeDict["color_to"];
                        defaultSetting.GraduatedColorRamp.Invert = (bool)colorRangeDict["invert"];
                    }

                    var sizeRangeDict = defaultSettingDict.ContainsKey("size_range") ? defaultSettingDict["size_range"] as Dictionary<string, object> : null;
                    if (sizeRangeDict != null)
                    {
                        // size_from and size_to are unboxed as int, so the stored range values
                        // must be boxed ints.
                        defaultSetting.GraduatedSizeRange.SizeFrom = (int)sizeRangeDict["size_from"];
                        defaultSetting.GraduatedSizeRange.SizeTo = (int)sizeRangeDict["size_to"];
                    }
                }
            }
            else if (mapSuiteSymbology is ISymbologyPolylineDefaultSetting)
            {
                // Same steps as the point branch, with styles going to PolylineStyles and
                // size_range going to GraduatedThicknessRange.
                var defaultSetting = mapSuiteSymbology as ISymbologyPolylineDefaultSetting;
                var defaultSettingDict = symbologyProps["default_settings"] as Dictionary<string, object>;
                if (defaultSettingDict != null)
                {
                    var defaultNo = (int)defaultSettingDict["default_no"];

                    defaultSetting.PolylineStyles.Clear();

                    for (int i = 0; i < defaultNo; i++)
                    {
                        var key = string.Format("default_setting_{0}", i + 1);

                        var settingDict = defaultSettingDict[key] as Dictionary<string, object>;

                        if (settingDict == null)
                            continue;

                        var lineStyleType = (SymbologyOption)settingDict["symbology_type"];
                        var lineStyle = settingDict["feature_style"] as Dictionary<string, object>;
                        defaultSetting.PolylineStyles.Add(lineStyleType, _DeserializeFeatureStyle(lineStyle) as ISymbologyPolylineFeatureStyle);
                    }

                    var colorRangeDict = defaultSettingDict.ContainsKey("color_range") ? defaultSettingDict["color_range"] as Dictionary<string, object> : null;
                    if (colorRangeDict != null)
                    {
                        defaultSetting.GraduatedColorRamp.ColorRamp.FromColor = (Color)colorRangeDict["color_from"];
                        defaultSetting.GraduatedColorRamp.ColorRamp.ToColor = (Color)colorRangeDict["color_to"];
                        defaultSetting.GraduatedColorRamp.Invert = (bool)colorRangeDict["invert"];
                    }

                    var sizeRangeDict = defaultSettingDict.ContainsKey("size_range") ? defaultSettingDict["size_range"] as Dictionary<string, object> : null;
                    if (sizeRangeDict != null)
                    {
                        defaultSetting.GraduatedThicknessRange.SizeFrom = (int)sizeRangeDict["size_from"];
                        defaultSetting.GraduatedThicknessRange.SizeTo = (int)sizeRangeDict["size_to"];
                    }
                }

            }
            else if (mapSuiteSymbology is ISymbologyPolygonDefaultSetting)
            {
                // Reads only the styles and color_range, the two parts the writer emits for
                // polygons.
                var defaultSetting = mapSuiteSymbology as ISymbologyPolygonDefaultSetting;
                var defaultSettingDict = symbologyProps["default_settings"] as Dictionary<string, object>;
                if (defaultSettingDict != null)
                {
                    var defaultNo = (int)defaultSettingDict["default_no"];
                    defaultSetting.PolygonStyles.Clear();

                    for (int i = 0; i < defaultNo; i++)
                    {
                        var key = string.Format("default_setting_{0}", i + 1);

                        var settingDict = defaultSettingDict[key] as Dictionary<string, object>;

                        if (settingDict == null)
                            continue;

                        var polyStyleType = (SymbologyOption)settingDict["symbology_type"];

                        var polyFeatureStyle = settingDict["feature_style"] as Dictionary<string, object>;
                        defaultSetting.PolygonStyles.Add(polyStyleType, _DeserializeFeatureStyle(polyFeatureStyle) as ISymbologyPolygonFeatureStyle);

                    }

                    var colorRangeDict = defaultSettingDict.ContainsKey("color_range") ? defaultSettingDict["color_range"] as Dictionary<string, object> : null;
                    if (colorRangeDict != null)
                    {
                        defaultSetting.GraduatedColorRamp.ColorRamp.FromColor = (Color)colorRangeDict["color_from"];
                        defaultSetting.GraduatedColorRamp.ColorRamp.ToColor = (Color)colorRangeDict["color_to"];
                        defaultSetting.GraduatedColorRamp.Invert = (bool)colorRangeDict["invert"];
                    }
                }
            }

            var categorySettings = mapSuiteSymbology as ISymbologyCategorySettings;
            if (categorySettings != null)
            {
                // Unlike the optional parts inside default_settings, this lookup has no
                // ContainsKey check, so an instance that supports categories requires
                // category_settings to be present.
                var classifySettings = symbologyProps["category_settings"] as Dictionary<string, object>;
                if (classifySettings != null)
                {
                    // The writer always stores symbol_field when it writes this section, so this
                    // direct lookup holds for its output.
                    categorySettings.SymbolField = (string)classifySettings["symbol_field"];
                    categorySettings.SpecifiedSymbols.Clear();

                    // classify_no is optional, since the writer omits it when SpecifiedSymbols was
                    // null; zero makes the loop read nothing.
                    var categorySettingNumber = classifySettings.ContainsKey("classify_no") ? (int)classifySettings["classify_no"] : 0;

                    for (int i = 0; i < categorySettingNumber; i++)
                    {
                        var key = string.Format("category_setting_{0}", i + 1);

                        var categorySettingDict = classifySettings[key] as Dictionary<string, object>;

                        if (categorySettingDict != null)
                        {
                            // Each category is rebuilt as a new SymbologyCategorySetting, and its
                            // four scalar values are unboxed from the stored entry.
                            var categorySetting = new LANNOLOR.Chart.Map.ResultMapWithToc.SymbologyCategorySetting()
                            {
                                SymbolType = (SymbologyOption)categorySettingDict["symbology_type"],
                                Value = (string)categorySettingDict["break_value"],
                                Description = (string)categorySettingDict["description"],
                                IsOthersStyle = (bool)categorySettingDict["is_others_style"],
                            };

                            var featureStyleDict = categorySettingDict["feature_style"] as Dictionary<string, object>;
                            // The category style may be of any geometry and is rebuilt through the
                            // same CreateFeatureStyleInstance factory as the default styles.
                            categorySetting.SymbolFeature = _DeserializeFeatureStyle(featureStyleDict);

                            // Added in key order, so the restored list order matches the
                            // serialized one.
                            categorySettings.SpecifiedSymbols.Add(categorySetting);
                        }
                    }

                }
            }

            var labelableInterface = mapSuiteSymbology as ISymbologyLabel;
            if (labelableInterface != null)
            {
                // labeling must be present once the instance implements ISymbologyLabel. Its four
                // values are unboxed as bool, string, int and Color, matching what the writer
                // boxed.
                var labelSettings = symbologyProps["labeling"] as Dictionary<string, object>;
                if (labelSettings != null)
                {
                    labelableInterface.LabelVisible = (bool)labelSettings["showlabel"];
                    labelableInterface.LabelField = (string)labelSettings["labelfield"];
                    labelableInterface.FontSize = (int)labelSettings["fontsize"];
                    labelableInterface.FontColor = (Color)labelSettings["fontcolor"];
                }
            }
            // The returned object holds the restored sections; any section its interfaces did not
            // cover keeps the factory's values.
            return mapSuiteSymbology;
        }

        #endregion
    }
}
