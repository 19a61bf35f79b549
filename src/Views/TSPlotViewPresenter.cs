/*
 * Drives a time-series plot view by fetching series from the result manager service, stamping them
 * with a plot target, and passing them to the view to draw. Static helpers turn a TSPlotData into
 * chart data and pick a style and y-axis for it. It also pushes the time axes of plotted data
 * sources to the shared AnimateService. A flag held only during that push lets the presenter
 * re-publish the resulting axes-changed event on a work-item topic.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LANNOLOR.Amelia.ResultView.Interface;
using Microsoft.Practices.CompositeUI.SmartParts;
using System.Windows.Forms;
using LANNOLOR.Amelia.ResultView.UtilTools;
using LANNOLOR.Chart.TimeSeries;
using LANNOLOR.Chart;
using LANNOLOR.Chart.TSPlot;
using Microsoft.Practices.CompositeUI.EventBroker;
using LANNOLOR.Amelia.SysCommonModule.Interface;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using DevExpress.XtraTreeList.Nodes;

namespace LANNOLOR.Amelia.ResultView.Views
{
    public class TSPlotViewPresenter : Presenter<ITSPlotView>
    {
        private ILogService _logService;
        public ILogService LogService
        {
            get { return _logService; }
        }

        /// <summary>
        /// Picks the y-axis by unit. Axis 0 is used when nothing is plotted yet. Otherwise the last
        /// existing series whose unit matches case-insensitively decides the axis, and axis 1 is
        /// used if none matches. For example, with "m" on axis 0 and "m3/s" on axis 1, a new "M"
        /// series gets 0 and a "kg" series gets 1.
        /// </summary>
        public static TimeSeriesStyle GetTsStyle(TSPlotData tsData, IDictionary<TimeSeriesData,TimeSeriesStyle> existTsData)
        {
            int yaxisIdx = -1;
            if (existTsData==null || existTsData.Count==0)
            {
                yaxisIdx = 0;
            }
            else
            {

                foreach (var keyValuePair in existTsData)
                {
                    if (keyValuePair.Key.Unit.Equals(tsData.Unit, StringComparison.InvariantCultureIgnoreCase))
                        yaxisIdx = keyValuePair.Value.YAxis;
                }
                if (yaxisIdx < 0)
                    yaxisIdx = 1;
            }
            // Each call draws a fresh random line colour, so the same series can get a different
            // colour on each call.
            Color color = ChartHelper.GetRandomColor(true);
            var tsStyle = new TimeSeriesStyle
                              {
                                                              LineColor = color,
                                                              TsItem = tsData.ItemTypeInfo,
                                                              FileName = tsData.FilePath,
                                                              Name = tsData.Name,
                                                              MUID = tsData.ElementId,
                                                              YAxis =yaxisIdx
                                                          };
            
            return tsStyle;
        }


        /// <summary>
        /// Copies the first TimeStepCount values into newly allocated arrays, so the source X and Y
        /// arrays must hold at least that many entries.
        /// </summary>
        public static TimeSeriesData ConvertTsData(TSPlotData tsData)
        {
            var plotData = new TimeSeriesDataEx
                               {
                                   XValues = new double[tsData.TimeStepCount],
                                   YValues = new double[tsData.TimeStepCount],
                                   Name = tsData.Name,
                                   FilePath = tsData.FilePath,
                                   Unit = tsData.Unit,
                                   Id = tsData.FullId,
                                   NullValue = tsData.DeleteData,
                                   ItemTypeInfo = tsData.ItemTypeInfo,
                                   ElementId = tsData.ElementId,
                                   Target = tsData.Target,
                                   Group = tsData.Group
                               };
            for (int i = 0; i < tsData.TimeStepCount; i++)
            {
                plotData.XValues[i] = tsData.XValues[i];
            }
            for (int i = 0; i < tsData.TimeStepCount; i++)
            {
                plotData.YValues[i] = tsData.YValues[i];
            }
            return plotData;
        }

        public override void OnCloseView()
        {
            CloseView();
        }

        /// <summary>
        /// Groups the given ids into one time axis per data source and hands them to the animation
        /// service, with the view's hash code passed as the caller's identity.
        /// </summary>
        public void UpdateAnimationAxes(IEnumerable<string> fullIds)
        {
            var dateTimeAxes = GetCurrentDateTimeAxes(fullIds);
            // Instance_AnimationAxesChanged forwards axes-changed events only while this flag is
            // set, which covers events raised synchronously inside OnUpdateAxes.
            _isUpdatingAxesFromTsPlot = true;
            AnimateService.Instance.OnUpdateAxes
                (dateTimeAxes, View.GetHashCode());
            _isUpdatingAxesFromTsPlot = false;
        }

        public void PullNewItem(string target)
        {
            var resultManagerService = WorkItem.Services.Get<IResultManagerService>();
            // Passing null asks the service for series without naming a source file.
            var tsd = resultManagerService.GetTsDataAdd2TsPlot(null);
            // A null target keeps whatever Target each series already carries.
            if (target != null)
            {
                foreach (var tsData in tsd)
                {
                    tsData.Target = target;
                }
            }
            View.PlotTimeSeries(tsd);
        }

        /// <summary>
        /// Adds series from a dropped file. A non-null drop node overrides each series' target,
        /// while a null file does nothing.
        /// </summary>
        public void AddDroppedItem(TreeListNode targetNode, TsFileProperties tsFileProperties)
        {
            if (tsFileProperties == null)
                return;
            var resultManagerService = WorkItem.Services.Get<IResultManagerService>();
            var tsd = resultManagerService.GetTsDataAdd2TsPlot(tsFileProperties);
            foreach (var tsData in tsd)
            {
                if (targetNode != null)
                {
                    var node = targetNode;
                    // Descends through first children until a node's Tag carries style
                    // information. The walk depends only on targetNode, so every series receives
                    // the same target.
                    while (node != null && !(node.Tag is IStyleAppearanceBase))
                            {
                                node = node.FirstNode;
                            }
                    // If the descent runs out of nodes, the text of the drop node's first column
                    // becomes the target.
                    tsData.Target = node == null ? Convert.ToString(targetNode[0]) : ((IStyleAppearanceBase)node.Tag).Target;
                }
            }
            View.PlotTimeSeries(tsd);
        }

        /// <summary>
        /// The given type needs a public parameterless constructor and must implement
        /// ISmartPartInfo, otherwise creation or the cast throws.
        /// </summary>
        internal ISmartPartInfo GetSmartPartInfo(System.Type smartPartInfoType)
        {
            var result = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
            // The current local time in the title tells apart plot windows opened at different
            // moments.
            result.Title = string.Format("Ts Plot ({0})", DateTime.Now.ToLongTimeString());
            result.Description = "TS Plot";
            return result;
        }

        private bool _isUpdatingAxesFromTsPlot = false;

        /// <summary>
        /// Runs when the view is attached. It fetches the log service and subscribes to the
        /// singleton animation service's axes-changed event.
        /// </summary>
        protected override void OnViewSet()
        {
            base.OnViewSet();
            _logService = WorkItem.Services.Get<ILogService>();
            AnimateService.Instance.AnimationAxesChanged += Instance_AnimationAxesChanged;

        }

        void Instance_AnimationAxesChanged(object sender, LANNOLOR.Services.EventArgs<AnimationTimeAxes> e)
        {
            // Events from other sources are ignored, so the topic carries only axes changes
            // started by this presenter's UpdateAnimationAxes.
            if(_isUpdatingAxesFromTsPlot)
                WorkItem.EventTopics["topic://ResultViewModule/AnimationAxesChangingFromTSPlot"]
                  .FireEx(sender, e, WorkItem, PublicationScope.WorkItem);
        }

        /// <summary>
        /// Maps each id to its file's dataset and keys the result by the dataset's DataSource, so
        /// ids from files sharing a source produce one entry.
        /// </summary>
        private IDictionary<string, TsTimeAxis> GetCurrentDateTimeAxes(IEnumerable<string> fullIds)
        {
            var res = new Dictionary<string, TsTimeAxis>();
            var disc = WorkItem.Services.Get<IDiscreteService<IResultDataset, string>>();
            foreach (var fullId in fullIds)
            {
                var filePath = TsDataId.GetFilePath(fullId);
                var rds = disc.Get(filePath);
                // The first id seen for a data source supplies its axis, and later ids with the
                // same source are skipped rather than overwriting it.
                if (!res.ContainsKey(rds.DataSource))
                    res.Add(rds.DataSource, new TsTimeAxis { rds.GetDateTimes(true).ToList() });

            }
            return res;
        }
    }
}
