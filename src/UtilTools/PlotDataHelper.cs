/*
 * Builds chart plot data from stored time series. Each public entry point looks up a result
 * dataset by its file path, fetches one series by repository id and hands it to CreatePlotData.
 * CreatePlotData fills x values as OLE Automation dates and y values, optionally converted to a
 * target EUM unit. The TsDataId overload also adds the name, unit text, element label and delete
 * value, while PopulatePlotData copies the arrays into the given object and returns a style for
 * it.
 */
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Chart;
using LANNOLOR.Chart.TimeSeries;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.Chart.TSPlot;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.EUM;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using LANNOLOR.Services.TimeSeries;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LANNOLOR.Amelia.ResultView.UtilTools
{
    public static class PlotDataHelper
    {
        /// <summary>
        /// Writes the computed x and y arrays into tsId itself and returns a style whose LineColor
        /// is a default Color, which equals Color.Empty.
        /// </summary>
        public static TimeSeriesStyle PopulatePlotData(this IDiscreteService<IResultDataset, string> tsServer, TimeSeriesDataEx tsId)
        {
            string DatasetId = TsDataId.GetFilePath(tsId.Id);
            string ItemId = TsDataId.GetRepositoryId(tsId.Id);
            int unitTarget = TsDataId.GetTargetUnit(tsId.Id);

            IResultDataset ds = tsServer.Get(DatasetId);
            TimeSeries<string, double> tsData = ds.TsDataService.Get(ItemId);
            TSPlotData plotData = CreatePlotData(tsData, unitTarget);
            tsId.XValues = plotData.XValues;
            tsId.YValues = plotData.YValues;

            return new TimeSeriesStyle
            {
                LineColor = new System.Drawing.Color(),
                TsItem = tsId.ItemTypeInfo,
                FileName = tsId.FilePath,
                Name = tsId.Name
            };
        }

        public static TSPlotData GetPlotData(this IDiscreteService<IResultDataset, string> tsServer, TsDataId tsId)
        {
            IResultDataset ds = tsServer.Get(tsId.DsId);
            TimeSeries<string, double> tsData = ds.TsDataService.Get(tsId.ToRepositoryId());
            // The target unit is the item's own EUM unit, so values are converted from the series
            // unit into it whenever the two differ.
            TSPlotData plotData = CreatePlotData(tsData, (int)tsId.TsItemType.Q.EumQuantity.UnitInt);
            // A non-NaN chainage marks a position along a branch. The label then reads, for
            // example, B1(N1 -> N2)12.35 for name B1, nodes N1 and N2 and chainage 12.3456,
            // because g4 keeps four significant digits. The decimal separator follows the current
            // culture.
            bool isVerLine = !Double.IsNaN(tsId.EId.Chainage);
            string elmId = tsId.EId.Id;
            if (isVerLine)
            {
                object name = ds.GetAttribute(tsId.ToFeatureId(), "Name");
                object fromNodeId = ds.GetAttribute(tsId.ToFeatureId(), "FromNodeID");
                object toNodeId = ds.GetAttribute(tsId.ToFeatureId(), "ToNodeID");
                elmId = string.Format(CultureInfo.CurrentCulture, "{0}({1} -> {2}){3:g4}", name, fromNodeId, toNodeId, tsId.EId.Chainage);
            }

            plotData.Name = tsId.ToTsName();
            plotData.Unit = tsId.TsItemType.Q.EumQuantity.UnitDescription;
            plotData.FullId = tsId.ToFullId();
            plotData.FilePath = tsId.DsId;
            plotData.ItemTypeInfo = tsId.TsItemType.Description;
            plotData.ElementId = elmId;
            plotData.DeleteData = ds.GetDeleteValue();
            // A NaN delete value from the dataset is replaced by Floatmin, so the plot data never
            // carries NaN as its delete value.
            if (Double.IsNaN(plotData.DeleteData))
            {
                plotData.DeleteData = Floatmin;
            }

            return plotData;
        }

        /// <summary>
        /// Reads the dataset path, repository id and target unit from the full id string. Unlike
        /// the TsDataId overload, it sets no name, unit text or element label.
        /// </summary>
        public static TSPlotData GetPlotData(this IDiscreteService<IResultDataset, string> tsServer, string fullId)
        {
            string DatasetId = TsDataId.GetFilePath(fullId);
            IResultDataset ds = tsServer.Get(DatasetId);
            TimeSeries<string, double> tsData = ds.TsDataService.Get(TsDataId.GetRepositoryId(fullId));
            TSPlotData plotData = CreatePlotData(tsData, TsDataId.GetTargetUnit(fullId));
            plotData.FullId = fullId;
            plotData.FilePath = DatasetId;
            plotData.ItemTypeInfo = TsDataId.GetRepositoryId(fullId);
            return plotData;
        }

        private const float Floatmin = (float)3.4e-038;

        /// <summary>
        /// A unitTarget of 0 means no conversion. The arrays are sized to the number of time steps,
        /// so an empty series gives empty arrays.
        /// </summary>
        private static TSPlotData CreatePlotData(TimeSeries<string, double> tsData, int unitTarget = 0)
        {
            TSPlotData plotData = new TSPlotData
            {
                TimeStepCount = tsData.Data.DateTimes.Count,
                XValues = new double[tsData.Data.DateTimes.Count],
                YValues = new double[tsData.Data.DateTimes.Count],
                DataType = ToTimeValueType(tsData.DataType)
            };

            int unitSource = 0;
            // Conversion is switched off when the series unit text does not parse as an integer or
            // already equals the target. For example, Unit "1000" with target 1000 copies values
            // unchanged.
            if (unitTarget != 0)
            {
                if (!int.TryParse(tsData.Unit, out unitSource))
                {
                    unitTarget = 0;
                }
                if (unitSource == unitTarget)
                {
                    unitTarget = 0;
                }
            }

            for (int k = 0; k < tsData.Data.DateTimes.Count; k++)
            {
                var val = (double?)tsData.Data.Values[k];
                // A null value is plotted as 0.
                double value = val.HasValue ? (double)val : 0;
                if (unitTarget != 0)
                {
                    double convertedValue;
                    EUMWrapper.eumConvertUnit(unitSource, value, unitTarget, out convertedValue);
                    plotData.YValues[k] = convertedValue;
                }
                else
                {
                    plotData.YValues[k] = value;
                }

                // OLE Automation date counts days from 30 December 1899, so noon on 1 January 1900
                // becomes 2.5.
                plotData.XValues[k] = tsData.Data.DateTimes[k].ToOADate();
            }

            return plotData;
        }

        #region Convert timeseriesType To TimeValueType
        /// <summary>
        /// Convert TimeSeriesDataType To TimeValueType
        /// </summary>
        public static TimeValueType ToTimeValueType(this TimeSeriesDataType tsType)
        {
            var mapDic = new Dictionary<TimeSeriesDataType, TimeValueType>
            {
                {TimeSeriesDataType.Accumulated,TimeValueType.Accumulated},
                {TimeSeriesDataType.Instantaneous,TimeValueType.Instantaneous},
                {TimeSeriesDataType.MeanStepBackward,TimeValueType.MeanStepBackward},
                {TimeSeriesDataType.MeanStepForward,TimeValueType.MeanStepForward},
                {TimeSeriesDataType.StepAccumulated,TimeValueType.StepAccumulated}
            };
            // Any data type missing from the table falls back to Instantaneous instead of
            // throwing.
            if (!mapDic.ContainsKey(tsType))
            {
                return TimeValueType.Instantaneous;
            }
            return mapDic[tsType];
        }
        #endregion
    }
}
