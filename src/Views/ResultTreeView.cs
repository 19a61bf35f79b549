/*
 * Hosts the result-file tree and connects it to time animation and to the result maps in the
 * shell's MDI workspace. The constructor hooks the animation bar and the shared AnimateService
 * events and disables the static ribbon buttons; the tree control's Load handler finishes the
 * wiring and replays result files that SimFinished queued before loading completed. Animation
 * state and step events are passed on to every IResultView in the workspace, while the static
 * track bar is kept in step through a flag that tells code-driven changes from user drags. Tree
 * events for plots, picking and maps are republished as event-broker topics through the
 * presenter's WorkItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.UtilTools;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.Amelia.ResultView.Views.ScenarioComparison;
using LANNOLOR.Amelia.SimulationModule.Interface.EventArgs;
using LANNOLOR.Amelia.SysCommonModule.Interface;
using LANNOLOR.MapSuite.DesktopEdition;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using LANNOLOR.Services;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace LANNOLOR.Amelia.ResultView.Views {
    [SmartPart]
    public partial class ResultTreeView : UserControl, IResultTreeView, ISmartPartInfoProvider, IAnimationSubscriber {
        /// <summary>
        /// CreateNew has ObjectBuilder inject a fresh presenter, and the setter links it back to
        /// this view, so every other member that reads _presenter depends on this injection having
        /// happened.
        /// </summary>
        [CreateNew]
        public ResultTreePresenter Presenter {
            set {
                _presenter = value;
                _presenter.View = this;
            }
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType) {
            return _presenter.GetSmartPartInfo(smartPartInfoType);
        }

        public void AnimationBarReset() {
            animationBar1.AnimationReset();
        }

        private ResultTreePresenter _presenter;
        /// <summary>
        /// True only while UpdateAniTrack writes the track bar, so the EditValueChanged handler can
        /// ignore that write instead of treating it as a seek.
        /// </summary>
        private bool _isAniTrackBarChangeAutomatically;
        /// <summary>
        /// Static and shared by all instances; both fields must be assigned before the first view
        /// is constructed or loaded, because the constructor enumerates the mapping and the Load
        /// handler subscribes to the track bar.
        /// </summary>
        public static IDictionary<AniBarButton, BarButtonItem> AniButtonsMapping;
        public static BarEditItem AniTrackBar;

        public ResultTreeView() {
            InitializeComponent();
            #region TimeAnimationBar
            animationBar1.AnimationButtonStatusChanged += animationBar1_AnimationButtonStatusChanged;

            var animateService = AnimateService.Instance;
            animateService.TimeStepMoved += HandleTimeStepMoved;
            animateService.AnimationStateChanged += HandleAnimationStateChanged;

            // Every ribbon button starts disabled and gets its tag later from
            // animationBar1_AnimationButtonStatusChanged.
            foreach (var kv in AniButtonsMapping) {
                kv.Value.ItemClick += AniBtn_ItemClicked;
                kv.Value.Enabled = false;
            }
            #endregion TimeAnimationBar
        }

        /// <summary>
        /// The steps run in this order so that handlers are attached before queued files are added,
        /// _isLoaded flips only after the queue is flushed, and the loaded topic fires last.
        /// </summary>
        private void tsFileControl1_Load(object sender, EventArgs e) {
            tsFileControl1.Refresh();
            tsFileControl1.TsTocTree.TsFileTreeNodeChanging += TsTocTree_TsFileTreeNodeChanging;
            tsFileControl1.NewTsPlot += tsFileControl1_NewTsPlot;
            tsFileControl1.PickTsIdFromMap += tsFileControl1_PickTsIdFromMap;
            tsFileControl1.NewResultMap += (s, eInner) => _presenter.WorkItem.EventTopics["topic://ResultView/ResultShow2Map"].FireEx(tsFileControl1, eInner, _presenter.WorkItem, PublicationScope.Global);

            AniTrackBar.EditValueChanged += AniTrackBar_EditValueChanged;
            AniTrackBar.Enabled = false;
            // Files reported by SimFinished while the tree was still loading are added here once;
            // later results go straight to the tree.
            if (_tsFiles2Add != null)
                foreach (var tsFile in _tsFiles2Add)
                    tsFileControl1.TsTocTree.AddFile(tsFile, null, true, null);
            _isLoaded = true;

            //Load Handler Initialized Event
            _presenter.WorkItem.EventTopics["topic://ResultViewModule/ResultTsManagerLoaded"].FireEx(tsFileControl1, new EventArgs(), _presenter.WorkItem, PublicationScope.WorkItem);
        }

        /// <summary>
        /// 必须满足滚动图所选对象(时间静态数据)种类与结果图一致才可以picking(适配picking对象: 静态时间序列线和静态节点)
        /// </summary>
        private void tsFileControl1_PickTsIdFromMap(object sender, PickTsIdFromMapArg e) {
            if (e == null || e.TsFile == null || e.ItemSet == null)
                return;
            var selectWorkspace = _presenter.WorkItem.Workspaces["ShellMdiContentWorkspace"];
            // Only maps that already show a layer for the same file path and net type are offered
            // as pick targets.
            var hisResultMapLst = selectWorkspace.SmartParts.OfType<ResultMapView>().Where(map => map.HasResultLayer(e.TsFile.FilePath, e.ItemSet.NetType)) // 满足temporalId和ItemSet.Type相同
                                                         .ToList();
            var hisResultMapCaption = hisResultMapLst.Select(map => map.MapTitle).ToList();
            // The selector index 0 means create a new map, a negative value cancels, and n ≥ 1
            // maps to hisResultMapLst[n - 1]; with two existing maps, choosing 2 selects the
            // second one.
            using (var selector = new ResultMapSelector(hisResultMapCaption)) {
                if (System.Windows.Forms.DialogResult.OK == selector.ShowDialog()) {
                    if (selector.SelectResultMap < 0) {
                        return;
                    }

                    ResultMapView selectedMap;
                    if (selector.SelectResultMap == 0) {// create new resultMap
                        var resultlayer = new ResultMapLayer { File = e.TsFile, Type = e.ItemSet, Mode = ResultPresenter.ResultDataService.Interface.LayerDataMode.StaticData, SourceId = e.TsFile.SourceId };
                        _presenter.WorkItem.EventTopics["topic://ResultView/ResultShow2Map"].FireEx(tsFileControl1, new NewResultMapArgs(new[] { resultlayer }), _presenter.WorkItem, PublicationScope.Global);
                        // The new map is found only if the ResultShow2Map handler created it
                        // during FireEx with an Id equal to the layer's hash code; otherwise
                        // selectedMap stays null and no id selector is activated.
                        selectedMap = selectWorkspace.SmartParts.OfType<ResultMapView>().FirstOrDefault(m => m.Id == resultlayer.GetHashCode());
                    } else {
                        selectedMap = hisResultMapLst[selector.SelectResultMap - 1];
                        selectWorkspace.Show(selectedMap);
                    }

                    if (selectedMap != null)
                        selectedMap.ActivateIdSelector(e.TsFile.FilePath, e.ItemSet, e.PickedCallback);
                }
            }
        }

        private HashSet<string> _tsFiles2Add;
        private bool _isLoaded;
        /// <summary>
        /// Runs on the UI thread. Result paths that do not exist on disk are skipped, and before
        /// the tree has loaded the paths are queued in a HashSet, so a path reported twice is added
        /// only once.
        /// </summary>
        [EventSubscription("topic://RunSimulation/RunSimulationFinished", ThreadOption.UserInterface)]
        public void SimFinished(object sender, RunSimEndEventArgs simArg) {
            var resultPaths = simArg.ResultFilePaths;
            if (resultPaths != null) {
                foreach (var path in resultPaths.Where(File.Exists)) {
                    if (_isLoaded) // finish loading
                        tsFileControl1.TsTocTree.AddFile(path, null, true, null);
                    else { // while tsfile tree is still loading 
                        if (_tsFiles2Add == null)
                            _tsFiles2Add = new HashSet<string>();
                        _tsFiles2Add.Add(path);
                    }
                }
            }
        }

        private void tsFileControl1_NewTsPlot(object sender, NewTsPlotArgs e) {
            // A null argument or an empty data list publishes nothing.
            if (e == null || e.TsData.Count < 1)
                return;
            var args = GetTsDataAdd2TsPlot(e.TsData);
            // This is published on the root WorkItem's topic rather than the presenter's own, with
            // global scope.
            _presenter.WorkItem.RootWorkItem.EventTopics["TimeSeriesPlot"].FireEx(this, new EventArgs<IList<TSPlotData>>(args), null, PublicationScope.Global);
        }

        private void TsTocTree_TsFileTreeNodeChanging(object sender, TsFileTreeNodeEventArgs e) {
            _presenter.WorkItem.EventTopics["topic://ResultView/ResultTreeNodeChanging"].FireEx(tsFileControl1, e, _presenter.WorkItem, PublicationScope.Global);
        }

        public void HandleAnimationStateChanged(object sender, EventArgs<AnimateState> e) {
            // When the animation is over, the track bar goes back to 0 before the maps are told.
            if (e.Item == AnimateState.Over) UpdateAniTrack(0);

            var workspace = _presenter.WorkItem.Workspaces["ShellMdiContentWorkspace"];
            var includedMaps = workspace.SmartParts.OfType<IResultView>();
            foreach (var map in includedMaps) {
                map.HandleAnimationStateChanged(sender, e);
            }

            // The file tree is locked while the animation is running.
            tsFileControl1.AnimationLock = (e.Item == AnimateState.Running);

            // Scenario preparation happens only when async animation is not already active and the
            // run is at its first step (StepNo1 ≤ 1); AnimStart is called on every switch to
            // Running.
            if (e.Item == AnimateState.Running) {
                var aniInfo = AnimateService.Instance.CurrentAnimateInfo;
                //Prepare scenario for AsyncAnimation
                if (!AsyncAnimationManager.AsyncAnimationActivated && aniInfo != null && aniInfo.StepNo1 <= 1) {
                    ModuleController.PrepareToAnimation(workspace.SmartParts.OfType<ResultMapView>(), aniInfo.Axes.StepsCount, true);
                }
                AsyncAnimationManager.AnimStart();
            }
        }

        public void HandleTimeStepMoved(object sender, EventArgs<AnimateInfo> e) {
            var aniInfo = e.Item;
            // The track bar holds ten times the fraction of steps done; with StepNo1 = 5 and
            // StepsCount = 20, 10.0 * 5 / 20 = 2.5 and the bar is set to 2.
            var percentValue = 10.0 * aniInfo.StepNo1 / aniInfo.Axes.StepsCount;
            UpdateAniTrack((int)percentValue);
            var includedMaps = _presenter.WorkItem.Workspaces["ShellMdiContentWorkspace"].SmartParts.OfType<IResultView>();
            foreach (var map in includedMaps) {
                map.HandleTimeStepMoved(sender, e);
            }
        }

        private void UpdateAniTrack(int pos) {
            _isAniTrackBarChangeAutomatically = true;
            AniTrackBar.EditValue = pos;
            _isAniTrackBarChangeAutomatically = false;
        }

        private void AniTrackBar_EditValueChanged(object sender, EventArgs e) {
            // Writes made by UpdateAniTrack and changes while the bar is disabled are ignored, so
            // only user drags cause a seek.
            if (_isAniTrackBarChangeAutomatically || !AniTrackBar.Enabled)
                return;
            var fPercentVal = (int)AniTrackBar.EditValue / 10.0;
            // A drag while the animation is neither paused nor running first moves the state to
            // Pause.
            if (AnimateService.Instance.AnimationState != AnimateState.Pause && AnimateService.Instance.AnimationState != AnimateState.Running)
                AnimateService.Instance.OnAnimationStateChanged(AnimateState.Pause);
            // This converts the bar value back to a one-based step; with value 2 and 20 total
            // steps, 0.2 * 20 + 1 = 5, while value 10 gives 1.0 * 20 + 0 = 20, so the last step is
            // not overshot.
            var stepNo = (int)(animationBar1.TotalTimeSteps * fPercentVal) + ((fPercentVal < 1.0) ? 1 : 0);
            animationBar1.AxisTimeNum = stepNo;

            animationBar1.UpdateButtonState(-1);

            //Go to the specified step
            AsyncAnimationManager.AnimToStep(animationBar1.AxisTimeNum - 1);
        }

        private void AniBtn_ItemClicked(object sender, ItemClickEventArgs e) {
            // The tag is assigned only by the status-changed handler, so clicks before the first
            // status event do nothing.
            if (e.Item.Tag == null)
                return;
            var aniBtn = (AniBarButton)e.Item.Tag;
            animationBar1.DoAnimationAction(aniBtn);
        }

        private void animationBar1_AnimationButtonStatusChanged(object sender, EventArgs<IDictionary<AniBarButton, bool>> e) {
            var statusDict = e.Item;
            // Previous, Next and the combined Run/Pause button are enabled whenever either pausing
            // or running is possible.
            var runItemEnable = statusDict[AniBarButton.Pause] || statusDict[AniBarButton.Run];
            foreach (var kv in AniButtonsMapping) {
                var btn = kv.Value;
                if (AniBarButton.Prev == kv.Key || AniBarButton.Next == kv.Key) {
                    btn.Enabled = runItemEnable;
                    btn.Tag = kv.Key;
                } else if (AniBarButton.Run == kv.Key) {
                    btn.Enabled = runItemEnable;
                    // One ribbon button serves as both Run and Pause; its caption and tag show
                    // which action the next click will pass to DoAnimationAction.
                    btn.Caption = statusDict[AniBarButton.Pause] ? "Pause" : "Run";
                    btn.Tag = statusDict[AniBarButton.Pause] ? AniBarButton.Pause : AniBarButton.Run;
                } else {
                    btn.Enabled = statusDict[kv.Key];
                    btn.Tag = kv.Key;
                }
            }
            // The track bar accepts seeks only while Run is available, which the EditValueChanged
            // guard checks.
            AniTrackBar.Enabled = statusDict[AniBarButton.Run];
        }

        /// <summary>
        /// result tree node data
        /// </summary>
        /// <returns></returns>
        public TsTocRootNode ExportTreeData() {
            return tsFileControl1.TsTocTree.ExportData();
        }

        /// <summary>
        /// Closes every result view in the MDI workspace first, then empties the tree.
        /// </summary>
        public void ClearAll() {
            var workSpace = _presenter.WorkItem.Workspaces["ShellMdiContentWorkspace"];
            foreach (var item in workSpace.SmartParts.OfType<IResultView>()) {
                var part = item as ISmartPartInfoProvider;
                ModuleController.CloseSmartPart(_presenter.WorkItem, part);
            }
            tsFileControl1.TsTocTree.RemoveAll();
        }

        public void LoadTreeData(TsTocRootNode treeData) {
            tsFileControl1.TsTocTree.LoadTsTree(treeData);
        }

        public IList<TsDataId> GetNewItems2AddTsPlot(TsFileProperties tsFile) {
            return tsFileControl1.GetNewItems2AddTsPlot(tsFile);
        }

        public IList<ResultMapLayer> GetNewLayers2AddResultMap(TsFileProperties tsFile) {
            return tsFileControl1.GetNewLayers2AddResultMap(tsFile);
        }
    }
}
