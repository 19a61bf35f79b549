/*
 * Converts a collection of map style appearances into a nested string-keyed dictionary and
 * rebuilds appearances from that dictionary. The constructor hands the three factory methods to
 * the two helper serializers, which call them to create concrete point, line, area or
 * background-layer symbology objects while reading or writing symbology. SerializeStypeAppearance
 * writes one section per appearance with the shared style properties plus a result_layer or
 * back_layer sub-dictionary. DeserializeStypeAppearance first recreates the layer through the map
 * view by type, then copies the shared properties back and restores the symbology. Key names and
 * value types must match exactly in both directions, because reading uses indexers and direct
 * casts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using LANNOLOR.Amelia.Infrastructure;
using LANNOLOR.Amelia.ProjectNodeData;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.Chart.Map;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
using LANNOLOR.Chart.Map.ResultMapWithToc;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.MockupData;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Amelia.ResultView
{
    public class StyleAppearancePfsSerializer
    {
        /// <summary>
        /// Writes and reads the full symbology of result layers, and relies on the two factory
        /// callbacks set in the constructor to build concrete point, line and area objects.
        /// </summary>
        private readonly MapSuiteSymbologyDictionarySerializer _symbologySerializer = new MapSuiteSymbologyDictionarySerializer();
        /// <summary>
        /// Writes and reads the symbology of background layers, and relies on the background
        /// factory callback set in the constructor.
        /// </summary>
        private readonly BackgroundLayerSymbologyDictionarySerialize _backgroundLayerSerializer = new BackgroundLayerSymbologyDictionarySerialize();

        public StyleAppearancePfsSerializer()
        {
            // These are assigned in the constructor so the helpers already have their factories
            // before any serialize or deserialize call reaches them.
            this._symbologySerializer.CreateFeatureStyleInstance = CreateFeatureStyleInstance;
            this._symbologySerializer.CreateSymbologyDataInstance = CreateSymbologyDataInstance;
            this._backgroundLayerSerializer.CreateBackgroundSymbologyInstance = CreateBackgroundSymbologyInstance;
        }

        /// <summary>
        /// Maps a feature type to a new style object of the matching geometry. Any value other than
        /// Point, Line or Area yields null.
        /// </summary>
        public ISymbologyFeatureStyle CreateFeatureStyleInstance(FeatureType featureType)
        {
            ISymbologyFeatureStyle Current = null;
            switch (featureType)
            {
                case FeatureType.Point:
                    {
                        Current = new SymbologyFeatureStylePoint();
                        break;
                    }
                case FeatureType.Line:
                    {
                        Current = new SymbologyFeatureStyleLine();
                        break;
                    }
                case FeatureType.Area:
                    {
                        Current = new SymbologyFeatureStyleArea();
                        break;
                    }

                default:
                    break;
            }
            return Current;
        }

        /// <summary>
        /// Same mapping as CreateFeatureStyleInstance, but for the UI symbology data objects.
        /// Unsupported feature types also yield null.
        /// </summary>
        public ISymbologyUIControlData CreateSymbologyDataInstance(FeatureType featureType)
        {
            ISymbologyUIControlData Current = null;
            switch (featureType)
            {
                case FeatureType.Point:
                    {
                        Current = new MapSuiteSymbologyPoint();
                        break;
                    }
                case FeatureType.Line:
                    {
                        Current = new MapSuiteSymbologyLine();
                        break;
                    }
                case FeatureType.Area:
                    {
                        Current = new MapSuiteSymbologyArea();
                        break;
                    }

                default:
                    break;
            }
            return Current;
        }

        /// <summary>
        /// Picks the symbology data class for a background layer category. Any category outside the
        /// four handled cases yields null.
        /// </summary>
        private ISymbologyUIControlData CreateBackgroundSymbologyInstance(CustomerLayerCatogary customerLayerType)
        {
            ISymbologyUIControlData Current = null;
            switch (customerLayerType)
            {
                case CustomerLayerCatogary.FeatureFile:
                    {
                        Current = new FeatureFileLayerSymbologyData();
                        break;
                    }
                case CustomerLayerCatogary.Image:
                    {
                        Current = new ImageLayerSymbologyData();
                        break;
                    }
                case CustomerLayerCatogary.MzChartRaster:
                    {
                        Current = new MzChartRasterSymbologyData();
                        break;
                    }
                case CustomerLayerCatogary.ThinkGeoRaster:
                    {
                        Current = new ThinkGeoRasterSymbologyData();
                        break;
                    }

                default:
                    break;
            }
            return Current;
        }

        /// <summary>
        /// Builds one section per appearance, keyed StyleAppearance_1, StyleAppearance_2 and so on
        /// in enumeration order, and an empty input returns an empty dictionary. Values are stored
        /// as their own runtime types (Color, enums, ints), so the reader must cast them back to
        /// the same types.
        /// </summary>
        public Dictionary<string, object> SerializeStypeAppearance(IEnumerable<IStyleAppearance> styleAppearances)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            // Starts at 1 and rises by one per appearance, so section keys are unique and the Add
            // below cannot meet a duplicate key.
            int sectionId = 1;
            foreach (IStyleAppearance styleAppearance in styleAppearances)
            {
                // Any appearance that is not a BackLayerAppearance is tagged ResultLayer here, and
                // the reader uses this tag to choose which sub-dictionary to read.
                Dictionary<string, object> styleSectionDictionary = new Dictionary<string, object>()
                {
                    {"appearance_type", (styleAppearance is BackLayerAppearance?StypeAppearanceEnum.BackLayer : StypeAppearanceEnum.ResultLayer)},
                    // Properties inherited from IStyleAppearance
                    {"AllowRemoveFromToc", styleAppearance.AllowRemoveFromToc},
                    {"Color", styleAppearance.Color},
                    {"DashStyle", styleAppearance.DashStyle},
                    {"DashStyleSupport", styleAppearance.DashStyleSupport},
                    {"DrawingIndex", styleAppearance.DrawingIndex},
                    {"LineColor", styleAppearance.LineColor},
                    {"MarkerColor", styleAppearance.MarkerColor},
                    {"MarkerSize", styleAppearance.MarkerSize},
                    {"MarkerStyle", styleAppearance.MarkerStyle},
                    {"MarkerSupport", styleAppearance.MarkerSupport},
                    {"Name", styleAppearance.Name},
                    {"PointStyle", styleAppearance.PointStyle},
                    {"ShapeType", styleAppearance.ShapeType},
                    {"ShowMarker",styleAppearance.ShowMarker},
                    {"Size",styleAppearance.Size},
                    {"Title",styleAppearance.Title},
                    {"Width",styleAppearance.Width},
                    // Properties inherited from IStyleAppearanceBase

                    {"SourceIndex",styleAppearance.SourceIndex},
                    {"Target",styleAppearance.Target},
                    {"TocGroupName",styleAppearance.TocGroupName},
                    {"TocSource",styleAppearance.TocSource},
                    {"Visible",styleAppearance.Visible}
                };
                // Result layers also store the full map symbology and the layer identity: the item
                // set as a string, source file id, layer id and mode. The reader rebuilds the
                // layer from the item set, source file id and mode only.
                if (styleAppearance is ResultStyleAppearance)
                {
                    styleSectionDictionary.Add("Map_symbology", this._symbologySerializer.GetSymbologyAllProperties(styleAppearance.MapSuiteSymbology));
                    ResultLayer Layer = (styleAppearance as ResultStyleAppearance).GetResultLayer();
                    Dictionary<string, object> cfgLayer = new Dictionary<string, object>();
                    cfgLayer.Add("itemset", Layer.ItemSet.Save2String());
                    cfgLayer.Add("src_file_id", Layer.SourceFileId);
                    cfgLayer.Add("layer_id", Layer.LayerId);
                    cfgLayer.Add("mode", Layer.Mode);
                    styleSectionDictionary.Add("result_layer", cfgLayer);
                }
                else if (styleAppearance is BackLayerAppearance)
                {
                    // Background layers store their layer type and path, which the reader passes
                    // to the map view to recreate the layer. They also store the symbology of the
                    // appearance's data source.
                    BackgroundLayer Layer = (styleAppearance as BackLayerAppearance).GetBackGroudLayer();
                    Dictionary<string, object> cfgLayer = new Dictionary<string, object>();
                    cfgLayer.Add("backlayer_type", Layer.LayerType);
                    cfgLayer.Add("path", Layer.Path);
                    Dictionary<string, object> SymbologyCfg = this._backgroundLayerSerializer.SerializeSymbologyDictionary((styleAppearance as BackLayerAppearance).DataSource);
                    cfgLayer.Add("symbology", SymbologyCfg);
                    styleSectionDictionary.Add("back_layer", cfgLayer);
                }

                // Post-increment: the first appearance gets StyleAppearance_1, and the counter
                // moves to 2 for the next one.
                string styleSectionId = string.Format("StyleAppearance_{0}", sectionId++);
                ret.Add(styleSectionId, styleSectionDictionary);
            }

            return ret;
        }

        /// <summary>
        /// Written as the appearance_type value of each section and cast back from it on read.
        /// </summary>
        public enum StypeAppearanceEnum { BackLayer, ResultLayer };

        /// <summary>
        /// Creates a new layer and its appearance from a section's sub-dictionary. For BackLayer,
        /// the map view adds the background layer as a side effect. For ResultLayer, the layer is
        /// created from the parsed source file id and item set and then gets its saved mode.
        /// Returns null when the sub-dictionary is not a Dictionary&lt;string, object&gt;, while a
        /// missing key throws KeyNotFoundException from the indexer.
        /// </summary>
        private IStyleAppearance _NewStyleAppearanceByType(Views.ResultMapView mapView, StypeAppearanceEnum type, Dictionary<string, object> appearanceStyle)
        {

            switch (type)
            {
                case StypeAppearanceEnum.BackLayer:
                    {
                        Dictionary<string, object> cfg = (appearanceStyle["back_layer"] as Dictionary<string, object>);
                        if (cfg != null)
                        {
                            string path = cfg["path"] as string;
                            // Direct unboxing cast: the stored value must unbox to BackLayerType,
                            // as the serializer wrote it, or an InvalidCastException is thrown.
                            BackLayerType layerType = (BackLayerType)cfg["backlayer_type"];
                            BackgroundLayer backLayer = mapView.AddBackgroundLayer(path, layerType);
                            return new BackLayerAppearance(backLayer);
                        }
                        break;
                    }
                case StypeAppearanceEnum.ResultLayer:
                    {
                        Dictionary<string, object> cfg = (appearanceStyle["result_layer"] as Dictionary<string, object>);
                        if (cfg != null)
                        {
                            // The stored id must be a string in GUID form; otherwise Guid.Parse
                            // throws FormatException.
                            Guid srcFileId = Guid.Parse((string)cfg["src_file_id"]);
                            TsItemSet itemSet = TsItemSet.ParseFromString((cfg["itemset"] as string));
                            ResultLayer Layer = ResultLayer.Create(srcFileId, itemSet);
                            // Mode is set after creation because ResultLayer.Create takes only the
                            // source file id and the item set.
                            Layer.Mode = (LayerDataMode)cfg["mode"];
                            return new ResultStyleAppearance(Layer);
                        }

                        break;
                    }
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Walks the sections in the dictionary's enumeration order and returns one appearance per
        /// section whose value is a Dictionary&lt;string, object&gt;. Other values are skipped, and
        /// an empty input gives an empty list. Recreated background layers are added to the map
        /// view along the way.
        /// </summary>
        public List<IStyleAppearance> DeserializeStypeAppearance(Views.ResultMapView mapView, Dictionary<string, object> styleSectionsPropValues)
        {
            List<IStyleAppearance> lst = new List<IStyleAppearance>();

            foreach (KeyValuePair<string, object> styleSection in styleSectionsPropValues)
            {
                // Exact type comparison, so a value whose type derives from Dictionary<string,
                // object> is skipped as well.
                if (styleSection.Value.GetType() == typeof(Dictionary<string, object>))
                {
                    Dictionary<string, object> styleSectionPropValues = styleSection.Value as Dictionary<string, object>;
                    if (styleSectionPropValues != null)
                    {
                        StypeAppearanceEnum apperanceType = (StypeAppearanceEnum)styleSectionPropValues["appearance_type"];
                        // The appearance is created first, so the saved shared properties below
                        // overwrite whatever values the new appearance started with.
                        IStyleAppearance appearance = this._NewStyleAppearanceByType(mapView, apperanceType, styleSectionPropValues);

                        // Properties inherited from IStyleAppearance
                        appearance.AllowRemoveFromToc = (bool)styleSectionPropValues["AllowRemoveFromToc"];
                        // Each cast must match the runtime type written by
                        // SerializeStypeAppearance. For example, Color must come back as a boxed
                        // Color and MarkerSize as a boxed int, or the cast throws
                        // InvalidCastException.
                        appearance.Color = (Color)styleSectionPropValues["Color"];
                        appearance.DashStyle = (DashStyle)styleSectionPropValues["DashStyle"];
                        appearance.DashStyleSupport = (bool)styleSectionPropValues["DashStyleSupport"];
                        appearance.DrawingIndex = (int)styleSectionPropValues["DrawingIndex"];
                        appearance.LineColor = (Color)styleSectionPropValues["LineColor"];
                        appearance.MarkerColor = (Color)styleSectionPropValues["MarkerColor"];
                        appearance.MarkerSize = (int)styleSectionPropValues["MarkerSize"];
                        appearance.MarkerStyle = (PointStyle)styleSectionPropValues["MarkerStyle"];
                        appearance.MarkerSupport = (bool)styleSectionPropValues["MarkerSupport"];
                        appearance.Name = (string)styleSectionPropValues["Name"];
                        appearance.PointStyle = (PointStyle)styleSectionPropValues["PointStyle"];
                        appearance.ShapeType = (ShapeType)styleSectionPropValues["ShapeType"];
                        appearance.ShowMarker = (bool)styleSectionPropValues["ShowMarker"];
                        appearance.Size = (int)styleSectionPropValues["Size"];
                        appearance.Title = (string)styleSectionPropValues["Title"];
                        appearance.Width = (int)styleSectionPropValues["Width"];
                        // Properties inherited from IStyleAppearanceBase
                        appearance.SourceIndex = (int)styleSectionPropValues["SourceIndex"];
                        appearance.Target = (string)styleSectionPropValues["Target"];
                        appearance.TocGroupName = (string)styleSectionPropValues["TocGroupName"];
                        appearance.TocSource = (string)styleSectionPropValues["TocSource"];
                        appearance.Visible = (bool)styleSectionPropValues["Visible"];
                        // Result appearances get their symbology rebuilt from Map_symbology. The
                        // helper's output is cast with as, so an object that does not implement
                        // IMapSuiteSymbology is stored as null.
                        if (appearance is ResultStyleAppearance)
                        {
                            Dictionary<string, object> symbologyPropertyInfo = styleSectionPropValues["Map_symbology"] as Dictionary<string, object>;
                            appearance.MapSuiteSymbology = this._symbologySerializer.DeserializeSymbologyAllPartProperties(symbologyPropertyInfo) as IMapSuiteSymbology;
                        }
                        else if (appearance is BackLayerAppearance)
                        {
                            BackLayerAppearance backLayerAppearance = appearance as BackLayerAppearance;
                            Dictionary<string, object> backgroudLayerPropInfo = (styleSectionPropValues["back_layer"] as Dictionary<string, object>);
                            // The background data source is restored only when back_layer is a
                            // dictionary; otherwise DataSource is left as it was after creation.
                            if (backgroudLayerPropInfo != null)
                            {
                                Dictionary<string, object> symbologyInfo = backgroudLayerPropInfo["symbology"] as Dictionary<string, object>;
                                backLayerAppearance.DataSource = this._backgroundLayerSerializer.DeserailizeSymbology(symbologyInfo);
                            }
                        }

                        lst.Add(appearance);
                    }
                }
            }

            return lst;
        }
    }
}
