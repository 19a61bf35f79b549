/*
 * A WinForms control that hosts a time-series chart inside a CompositeUI workspace and connects it
 * to its presenter, which supplies the WorkItem, services and logging. Items dropped on the chart,
 * and requests to add an item, go to the presenter. Converted series come back through
 * PlotTimeSeries, and their styles are drawn from the chart's own dictionary. The plotted state
 * can be flattened into a dictionary of indexed keys and rebuilt from it. Result-tree file events
 * remove or reload the affected series, and animation steps move the chart's time marker.
 * Shift+Alt+A marks a view as active, so TryAdd2Active sends new data to it.
 */
using DevExpress.XtraTreeList.Nodes;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.UtilTools;
using LANNOLOR.Chart.TimeSeries;
using LANNOLOR.Chart.TSPlot;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace LANNOLOR.Amelia.ResultView.Views
{
    /// <summary>
    /// The SmartPart attribute lets CompositeUI place this control in a workspace; nearly every
    /// method below goes through the injected presenter.
    /// </summary>
    [SmartPart]
    public class TSPlotView : UserControl, ITSPlotView, ISmartPartInfoProvider, IResultView, IAnimationSubscriber
    {
        /// <summary>
        /// Null until the Presenter setter runs, yet the event handlers, OnLoad and Restore all
        /// dereference it.
        /// </summary>
        private TSPlotViewPresenter _presenter;
        private IContainer components;
        /// <summary>
        /// Holds the plotted items, ordered targets, chart styles and cached series data;
        /// InitializeComponent creates it.
        /// </summary>
        private TsPlotView tsPlotCtrl;

        public TSPlotView()
        {
            // Must run first, because the handlers below attach to tsPlotCtrl, which only exists
            // after this call.
            this.InitializeComponent();
            // Add any events here.
            this.tsPlotCtrl.OnDroppedObject += this.tsPlotCtrl_OnDroppedObject;
            this.tsPlotCtrl.OnAddItem += this.tsPlotCtrl_OnAddItem;
            // Each change to the plotted set makes the presenter rebuild the animation axes from
            // every plotted id.
            this.tsPlotCtrl.TsPlotItemsChange += (s, e) => { this._presenter.UpdateAnimationAxes(this.tsPlotCtrl.AllPlottedItems); };
        }

        /// <summary>
        /// CreateNew has ObjectBuilder build a fresh presenter, and the setter links it back so the
        /// presenter can call this view.
        /// </summary>
        [CreateNew]
        public TSPlotViewPresenter Presenter
        {
            set
            {
                this._presenter = value;
                this._presenter.View = this;
            }
        }

        #region SAVE / RESTORE

        /// <summary>
        /// Toggled by Shift+Alt+A; TryAdd2Active sends data only to views where this is true.
        /// </summary>
        protected bool IsActiveView { get; set; }

        /// <summary>
        /// Set by the first GetSmartPartInfo call and kept so the unmarked title can be restored
        /// later.
        /// </summary>
        protected ISmartPartInfo OriginalInfo { get; private set; }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // For example, a view titled "Plot 1" becomes "Plot 1 <Active>" on the first press and
            // "Plot 1" again on the second.
            if (keyData == (Keys.A | Keys.Shift | Keys.Alt))
            {
                var ws = this._presenter.WorkItem.Workspaces["ShellMdiContentWorkspace"];
                this.IsActiveView = !this.IsActiveView;
                ws.ApplySmartPartInfo(this, new MySmartPartInfo(this.OriginalInfo, this.IsActiveView));
                // Switching this view on also clears the flag and the marker on any other active
                // plot view that has a stored OriginalInfo.
                var otherPlotViews = ws.SmartParts.OfType<TSPlotView>().Where(v => v != this);
                foreach (var pv in otherPlotViews)
                {
                    if (this.IsActiveView && pv.IsActiveView && pv.OriginalInfo != null)
                    {
                        pv.IsActiveView = false;
                        ws.ApplySmartPartInfo(pv, pv.OriginalInfo);
                    }
                }
            }
            // The key still goes to the base handler, so normal key processing continues after the
            // toggle.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Copies the description and appends " &lt;Active&gt;" to the title only when the flag is
        /// set.
        /// </summary>
        private class MySmartPartInfo : ISmartPartInfo
        {
            internal MySmartPartInfo(ISmartPartInfo original, bool isActiveView = false)
            {
                this.Description = original.Description;
                this.Title = original.Title + (isActiveView ? " <Active>" : string.Empty);
            }

            public string Description { get; set; }

            public string Title { get; set; }
        }

        /// <summary>
        /// The loop returns on the first active view, so at most one view receives the data; false
        /// means no view in the workspace is active.
        /// </summary>
        public static bool TryAdd2Active(IWorkspace targetWorkspace, IEnumerable<TSPlotData> tsData)
        {
            var activeViews = targetWorkspace.SmartParts.OfType<TSPlotView>().Where(v => v.IsActiveView);
            foreach (var activeView in activeViews)
            {
                activeView.PlotTimeSeries(tsData);
                return true;
            }
            return false;
        }

        [EventSubscription("topic://ResultViewModule/ResultTsManagerLoaded", ThreadOption = ThreadOption.UserInterface)]
        public void TsManagerLoad(object sender, EventArgs e)
        {
        }
        #endregion SAVE / RESTORE

        #region Views specific methods

        /// <summary>
        /// Reads the layout written by ExportPloted: two counts, then indexed keys; with
        /// TargetCount 2 it reads TsIDs0, TsIDs1, Target0, Target1, ChartStyle0 and ChartStyle1.
        /// </summary>
        public void Restore(IDictionary<string, object> savedPlotItems)
        {
            var tsDataCount = int.Parse(savedPlotItems["tsDataListCount"].ToString());
            var targetCount = int.Parse(savedPlotItems["TargetCount"].ToString());

            #region IDs

            var tsIds = new List<string>();
            for (int i = 0; i < targetCount; i++)
            {
                //for each target (t) there is at least one tsid marked with sid=u-1 i.e. not a column...
                var tObj = savedPlotItems[string.Format("TsIDs{0}", i)];
                // A saved id entry may be either one string or a list of strings, and both forms
                // are flattened into tsIds.
                var li = tObj as IList<object>;
                if (li == null)
                {
                    tsIds.Add(tObj as string);
                }
                else
                {
                    //...but there could also be more that have a specific range_sid...
                    tsIds.AddRange(li.Select(id => id as string));
                }
            }

            #endregion IDs

            #region Ts Data

            // get time series data
            var tsDataList = new List<TimeSeriesDataEx>();
            for (int i = 0; i < tsDataCount; i++)
            {
                // Each TsData entry is parsed back into a series object; the ids below are matched
                // against these objects.
                var tsDataDict = savedPlotItems[string.Format("TsData{0}", i)] as IDictionary<string, object>;
                tsDataList.Add(TimeSeriesDataEx.Parse(tsDataDict));
            }

            #endregion Ts Data

            #region Styles

            // get chart styles
            var styles = new Dictionary<string, TimeSeriesChartStyle>();
            for (int i = 0; i < targetCount; i++)
            {
                // A style is kept only when the entry is a Dictionary and its target name is a
                // string; other entries are skipped.
                var chartStyleDict = savedPlotItems[string.Format("ChartStyle{0}", i)] as Dictionary<string, object>;
                var target = savedPlotItems[string.Format("Target{0}", i)] as string;

                if (chartStyleDict != null && target != null)
                {
                    // Dictionary.Add throws if two indexes name the same target.
                    styles.Add(target, PropertyIoHelper.Read(chartStyleDict));
                }
            }

            #endregion Styles

            //get the tsplot service
            var ires = _presenter.WorkItem.Services.Get<IDiscreteService<IResultDataset, string>>();
            //clear
            this.tsPlotCtrl.ClearAll();

            // Series are plotted in saved id order, and each id is matched to its parsed data
            // without regard to case; ids with no match are skipped.
            foreach (var tsId in tsIds)
            {
                // deserialize
                var tsData = tsDataList.FirstOrDefault(td => td.Id.Equals(tsId, StringComparison.InvariantCultureIgnoreCase));
                if (tsData != null)
                {
                    var tsStyle = PlotDataHelper.PopulatePlotData(ires, tsData); // get tsStyle from resultService
                    this.tsPlotCtrl.PlotTimeSeries(tsData, tsStyle);
                }
            }

            // Saved styles and series data are applied only after every series has been plotted.
            this.tsPlotCtrl.UpdateChartStyles(styles);
            this.tsPlotCtrl.UpdateTsData(tsDataList);
        }

        public IDictionary<string, object> ExportPloted()
        {
            // The index i of a target ties Target{i}, TsIDs{i} and ChartStyle{i} together.
            var order = this.tsPlotCtrl.OrderedTargets;
            var tsdata = this.tsPlotCtrl.GetTsData();

            var savedPlotItems = new Dictionary<string, object>
            {
                {"tsDataListCount", tsdata.Count},
                {"TargetCount", order.Count}
            };

            // targets
            for (int i = 0; i < order.Count; i++)
            {
                savedPlotItems.Add(string.Format("Target{0}", i), order[i]);
            }

            for (int i = 0; i < order.Count; i++)
            {
                // Tsids
                savedPlotItems.Add(string.Format("TsIDs{0}", i), this.tsPlotCtrl.OrderDataIds[order[i]]);
                // chart style
                savedPlotItems.Add(string.Format("ChartStyle{0}", i), this.tsPlotCtrl.GetChartStyle(order[i]));
            }

            // tsdata
            int j = 0;
            foreach (var data in tsdata)
            {
                // The series go through SaveWithoutData, and the keys TsData0 up to
                // TsData(count-1) line up with tsDataListCount.
                savedPlotItems.Add(string.Format("TsData{0}", j++), data.SaveWithoutData());
            }

            return savedPlotItems;
        }

        public void HandleAnimationStateChanged(object sender, Services.EventArgs<AnimateState> e)
        {
        }

        /// <summary>
        /// Steps beyond StepsCount are ignored and Succeeded stays unset; with StepsCount 10, step
        /// 11 returns while step 10 is still shown.
        /// </summary>
        public void HandleTimeStepMoved(object sender, Services.EventArgs<AnimateInfo> e)
        {
            var animInfo = e.Item;
            if (animInfo.StepNo1 > e.Item.Axes.StepsCount)
                return;

            var time = animInfo.Axes.GetBaseStepDatetime(animInfo.StepNo1);
            this.tsPlotCtrl.UpdateAnimationStep(time);

            // Tells the sender of the animation event that this view followed the step.
            animInfo.Succeeded = true;
        }

        [EventSubscription("topic://ResultView/ResultTreeNodeChanging", ThreadOption = ThreadOption.UserInterface)]
        public void OnResultTreeNodeChanging(object sender, TsFileTreeNodeEventArgs e)
        {
            // Gathers the plotted ids that belong to any file in the event; if there are none, the
            // event is ignored.
            var affectedItems = this.tsPlotCtrl.AllPlottedItems.Where(id => e.TsFileList.Any(f => TsDataId.IdBelongFile(id, f.FilePath))).ToList();
            if (affectedItems.Count < 1)
                return;

            var tsServer = _presenter.WorkItem.Services.Get<IDiscreteService<IResultDataset, string>>();

            #region intercept remove
            if (e.Action == TsNodeAction.FileRemoved)
            {
                // Every series from a removed file is dropped, and the view may close if nothing
                // is left.
                this.RemoveTsItems(affectedItems);
                return;
            }
            #endregion

            #region intercept update
            if (e.Action == TsNodeAction.FileMetaDataChanged)
            {
                var file = e.TsFile;
                // Data types flagged false in DataTypesContained count as no longer in the file,
                // and the plotted ids that match them are removed.
                var tsItems = file.DataTypesContained.Where(ts => ts.Value == false).Select(ts => ts.Key);

                var removedTs = ProviderMikeHelper.GetMatched(tsItems, affectedItems);
                // Only runs while some series remain plotted; zero means RemoveTsItems has already
                // closed the view.
                if (this.RemoveTsItems(removedTs) > 0)
                {
                    // When the first step, last step and time step are all zero, the remaining
                    // series are not reloaded.
                    if (file.FirstTimeStep != 0 || file.LastTimeStep != 0 || file.TimeStep != 0)
                    {
                        var updateRemaining = affectedItems.Where(ts => !removedTs.Contains(ts)).Select(tsIt => TSPlotViewPresenter.ConvertTsData(PlotDataHelper.GetPlotData(tsServer, tsIt)) as TimeSeriesDataEx).ToList();
                        this.tsPlotCtrl.UpdateTsData(updateRemaining);
                    }
                }

                return;
            }
            #endregion
            
            #region intercept rename or move
            if (e.Action == TsNodeAction.FileLocationChanged)
            {
                // After a rename or move, every affected id is fetched again from the result
                // service so the chart gets fresh data.
                var renamedTs = affectedItems.Select(id => TSPlotViewPresenter.ConvertTsData(PlotDataHelper.GetPlotData(tsServer, id)) as TimeSeriesDataEx).ToList();
                this.tsPlotCtrl.UpdateTsData(renamedTs);
            }
            #endregion
        }

        /// <summary>
        /// Clear both plot & cached data.
        /// </summary>
        public void Clear()
        {
            this.tsPlotCtrl.ClearAll();
        }

        public void PlotTimeSeries(IEnumerable<TSPlotData> plotData)
        {
            var sw = new Stopwatch();
            sw.Start();

            // Each input becomes a converted series mapped to its style; ToDictionary throws if
            // two inputs convert to equal keys.
            var aiData = plotData.ToDictionary(TSPlotViewPresenter.ConvertTsData, d => TSPlotViewPresenter.GetTsStyle(d, this.tsPlotCtrl.TSDict));

            if (aiData.Count > 0)
            {
                this.tsPlotCtrl.PlotTimeSeries(aiData);
            }

            // The splash form is closed even when nothing was plotted.
            DevExpress.XtraSplashScreen.SplashScreenManager.CloseForm(false);

            sw.Stop();

            // Logs elapsed seconds at Verbose level; 1.234 seconds appears as "TS plot time:
            // 1.23s".
            _presenter.LogService.AddToView(string.Format("TS plot time: {0:#.##}s", sw.Elapsed.TotalSeconds), TraceEventType.Verbose);
        }

        /// <summary>
        /// Current ts plot view should provide ISmartPartInfo to WorkSpace.Show()
        /// method.
        /// 
        /// Implemented from ISmartPartInfoProvider
        /// </summary>
        /// <param name="smartPartInfoType">The object type of ISmartPartInfo</param>
        /// <returns>The smart part info of this view</returns>
        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // The first result is cached, so later calls return it whatever type is requested.
            return this.OriginalInfo ?? (this.OriginalInfo = this._presenter.GetSmartPartInfo(smartPartInfoType));
        }
        #endregion

        #region Event listeners
        /// <summary>
        /// Load all necessary data when the control is loaded.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // call handle all stuffs
            _presenter.OnViewReady();
            base.OnLoad(e);
        }

        private void tsPlotCtrl_OnAddItem(object sender, string e)
        {
            // The chart raises an item id string, which the presenter turns into a new plotted
            // item.
            _presenter.PullNewItem(e);
        }

        /// <summary>
        /// Returns how many items are still plotted after the removal; when that is zero, the view
        /// closes itself through ModuleController.
        /// </summary>
        private int RemoveTsItems(IEnumerable<string> tsItems)
        {
            foreach (var tsItem in tsItems)
            {
                tsPlotCtrl.RemoveTs(tsItem);
            }

            const int takeZeroCount = 0; // anything above will imply that we still have data to show!
            var takeCount = tsPlotCtrl.AllPlottedItems.Count();

            if (takeCount == takeZeroCount)
            {
                // Current workspace must be ShellMdiContentWorkspace
                ModuleController.CloseSmartPart(_presenter.WorkItem, this);
            }

            return takeCount;
        }

        private void tsPlotCtrl_OnDroppedObject(object sender, DragEventArgs e)
        {
            // The sender is cast to a tree node and the payload to TsFileProperties; either may be
            // null, and the presenter gets both.
            var di = sender as TreeListNode;

            // check for amelia data first (from resultTreeView)
            var resultNode = e.Data.GetData(typeof(TsFileProperties)) as TsFileProperties;
                       
            _presenter.AddDroppedItem(di, resultNode);
        }
        #endregion Event listeners

        #region IDisposable Override
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The view disposes its presenter together with its designer components.
                if (this._presenter != null)
                {
                    this._presenter.Dispose();
                }

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion IDisposable Override

        #region Designer Code
        /// <summary>
        /// Builds the chart control and docks it to fill this view.
        /// </summary>
        private void InitializeComponent()
        {
            this.tsPlotCtrl = new TsPlotView();
            this.SuspendLayout();
            // 
            // tsPlotView
            // 
            this.tsPlotCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tsPlotCtrl.Location = new System.Drawing.Point(0, 0);
            this.tsPlotCtrl.Name = "tsPlotView";
            this.tsPlotCtrl.Size = new System.Drawing.Size(269, 149);
            this.tsPlotCtrl.TabIndex = 0;
            // 
            // TSPlotView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tsPlotCtrl);
            this.Name = "TSPlotView";
            this.Size = new System.Drawing.Size(269, 149);
            this.ResumeLayout(false);
        }
        #endregion Designer Code
    }
}
