/*
 * Adds the result-viewing module to the shell: it builds the animation ribbon group, creates the
 * result tree view and registers the result services. At run time it answers event-broker topics
 * by opening or reusing map and time-series plot views in the MDI content workspace. Each time the
 * set of shown map views changes, it re-registers their map controls with the async animation
 * manager. The open views and the tree data are stored into and rebuilt from the project and its
 * layout file. Closed views stay in the WorkItem as a small cache that later requests reuse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors.Repository;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.Amelia.ResultViewModule.ResultBackNode;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.LayoutIO;
using LANNOLOR.MapSuite.DesktopEdition;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace LANNOLOR.Amelia.ResultView
{
    /// <summary>
    /// This module provides services and view associated with result data.
    /// </summary>
    public class ModuleController : WorkItemController
    {
        /// <summary>
        /// Name under which the result tree view is added in AddViews, and under which AddServices,
        /// the closing handler and the project hooks look it up.
        /// </summary>
        public const string TsTreeTabViewName = "TsTreeTabView";
        /// <summary>
        /// Layout section holding the appearance of each map view, keyed by the view's smart part
        /// name.
        /// </summary>
        private const string _resultLayoutModuleSectionName = "ResultView";
        private const string _tsPlotLayoutModuleSectionName = "TsPlotView";
        /// <summary>
        /// Number of closed views of one type that CloseSmartPart keeps in the WorkItem for reuse;
        /// any beyond this are removed and disposed.
        /// </summary>
        public const int ViewCacheThreshold = 3;

        /// <summary>
        /// The order matters: ExtendMenu registers the "AnimationGroup" site and fills the static
        /// button mapping, and AddServices fetches the tree view by name, so AddViews must create
        /// it first.
        /// </summary>
        public override void Run()
        {
            ExtendMenu();
            ExtendToolStrip();
            AddViews();
            AddServices();
        }

        private void ExtendToolStrip()
        {
        }

        private void ExtendMenu()
        {
           _createAnimationPageRibbons();
        }

        private void AddServices()
        {
            // Exposes the time-series container service, obtained from the service locator, on the
            // root WorkItem so that other modules can resolve it.
            WorkItem.RootWorkItem.Services.Add<IDiscreteService<IResultDataset,string>>(
                ServiceLocator.Get<IDiscreteService<IResultDataset,string>>("ResultDataService.TsContainerService"));
            var resultTreeView = WorkItem.SmartParts.Get<ResultTreeView>(TsTreeTabViewName);
            var resultManagerService = new ResultManagerService();
            // The manager service is bound to the one tree view instance created in AddViews.
            resultManagerService.Initialize(resultTreeView);
            WorkItem.RootWorkItem.Services.Add<IResultManagerService>(resultManagerService);

            var resultModuleViewAccessor = WorkItem.RootWorkItem.Services.AddNew<ResultModuleViewAccessor, IResultModuleViewAccessor>();
            // The accessor is given this module's WorkItem so that other code can reach its views
            // and workspaces through the root services.
            resultModuleViewAccessor.WorkItem = WorkItem;
        }

        /// <summary>
        /// Fills the static AniButtonsMapping and AniTrackBar on ResultTreeView, so the tree view
        /// can find the ribbon controls without holding a reference to this controller. The mapping
        /// is replaced each call, and Add would throw on a duplicate key within one call.
        /// </summary>
        public void _createAnimationPageRibbons()
        {
            ResultTreeView.AniButtonsMapping = new Dictionary<AniBarButton, BarButtonItem>();
            var animationBar = new RibbonPageGroup("Animation bar");
            // The group is first placed on the "AnimationPage" site and then registered as its own
            // site on the root WorkItem, so each button below can be added through
            // "AnimationGroup".
            WorkItem.UIExtensionSites["AnimationPage"].Add(animationBar);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("AnimationGroup", animationBar);

            BarButtonItem barButtonItem = new BarButtonItem
            {
                Caption = "<<",
                Hint = "Step backward",
                ButtonStyle = BarButtonStyle.Default
            };
            WorkItem.UIExtensionSites["AnimationGroup"].Add(barButtonItem);
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.Backward, barButtonItem);

            barButtonItem = new BarButtonItem
            {
                Caption = "Run",
                Hint = "Run/Pause",
                ButtonStyle = BarButtonStyle.Check
            };
            WorkItem.UIExtensionSites["AnimationGroup"].Add(barButtonItem);
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.Run, barButtonItem);

            barButtonItem = new BarButtonItem
            {
                Caption = ">>",
                Hint = "Step forward",
                ButtonStyle = BarButtonStyle.Default
            };
            WorkItem.UIExtensionSites["AnimationGroup"].Add(barButtonItem);
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.Forward, barButtonItem);

            barButtonItem = new BarButtonItem
            {
                Caption = "|<<",
                Hint = "Go to begin",
                ButtonStyle = BarButtonStyle.Default
            };
            WorkItem.UIExtensionSites["AnimationGroup"].Add(barButtonItem);
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.Rerun, barButtonItem);

            barButtonItem = new BarButtonItem
            {
                Caption = "Faster",
                Hint = "Faster",
                ButtonStyle = BarButtonStyle.Default
            };
            WorkItem.UIExtensionSites["AnimationGroup"].Add(barButtonItem);
            // Adding to the site creates a new link, which is the last one; marking it BeginGroup
            // draws a separator before the speed buttons.
            barButtonItem.Links[barButtonItem.Links.Count - 1].BeginGroup = true;
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.Faster, barButtonItem);

            barButtonItem = new BarButtonItem
            {
                Caption = "Slower",
                Hint = "Slower",
                ButtonStyle = BarButtonStyle.Default
            };
            WorkItem.UIExtensionSites["AnimationGroup"].Add(barButtonItem);
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.Slower, barButtonItem);

            barButtonItem = new BarButtonItem
            {
                Caption = "Save to AVI",
                Hint = "Save to AVI",
                ButtonStyle = BarButtonStyle.Default
            };
            WorkItem.UIExtensionSites["AnimationGroup"].Add(barButtonItem);
            // Clicking this button runs the "SaveToAvi" command, which saveToAvi_ItemClick
            // handles.
            WorkItem.Commands["SaveToAvi"].AddInvoker(barButtonItem, "ItemClick");
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.SaveToAvi, barButtonItem);

            var repositoryItemTrackBar = new RepositoryItemTrackBar();
            var aniTrackBar = new BarEditItem
            {
                Caption = "Track",
                Hint = "Animation track bar",
                Edit = repositoryItemTrackBar,
                Width = 200
            };
            ResultTreeView.AniTrackBar = aniTrackBar;
            WorkItem.UIExtensionSites["AnimationGroup"].Add(aniTrackBar);
            aniTrackBar.Links[barButtonItem.Links.Count - 1].BeginGroup = true;
            ResultTreeView.AniButtonsMapping.Add(AniBarButton.TrackBar, barButtonItem);
            // The track bar starts disabled; other code that drives the animation is expected to
            // enable it.
            aniTrackBar.Enabled = false;
        }

        private void AddViews()
        {
            // The tree view is stored under TsTreeTabViewName so later Get calls find this exact
            // instance.
            var treeViewTab = WorkItem.SmartParts.AddNew<ResultTreeView>(TsTreeTabViewName);
            var leftWorkspace = WorkItem.Workspaces["LeftTabWorkspace"];
            // The left tab workspace may be absent, in which case the tree view is created but not
            // shown.
            leftWorkspace?.Show(treeViewTab);
            var mdiWorkspace = WorkItem.Workspaces["ShellMdiContentWorkspace"];
            // The handler runs for every smart part closed in the content workspace, including
            // plot views.
            mdiWorkspace.SmartPartClosing += mdiWorkspace_SmartPartClosing;
        }

        /// <summary>
        /// The event is not cancelled, so the view still closes. It leaves the workspace but stays
        /// in WorkItem.SmartParts, which is what lets OnNewResultMap and OnTimeSeriesPlot reuse it
        /// later.
        /// </summary>
        void mdiWorkspace_SmartPartClosing(object sender, WorkspaceCancelEventArgs e)
        {
            var resultView = e.SmartPart as IResultView;
            if(resultView == null)
                return;
            if (resultView is ResultMapView)
            {
                var mdiWorkspace = WorkItem.Workspaces["ShellMdiContentWorkspace"];
                // The closing map is excluded so that its control is no longer registered with the
                // animation manager.
                var restRViews = mdiWorkspace.SmartParts.OfType<IResultView>().Where(v => v != resultView).ToList();
                // Called with enable false, this only stops the animation and registers the
                // remaining maps.
                PrepareToAnimation(restRViews,0, false);

                var resultTreeView = WorkItem.SmartParts.Get<ResultTreeView>(TsTreeTabViewName);
                resultTreeView.AnimationBarReset();
                resultView.Clear();

                var curAnimateInfo = AnimateService.Instance.CurrentAnimateInfo;
                // Animation restarts over the remaining views only when an animation with at least
                // one step is loaded; otherwise it stays stopped after the reset.
                if (curAnimateInfo != null && curAnimateInfo.Axes != null && curAnimateInfo.Axes.StepsCount > 0)
                    PrepareToAnimation(restRViews, curAnimateInfo.Axes.StepsCount, true);
            }
            else
            {
                resultView.Clear();
            }
        }

        /// <summary>
        /// Non-map views in rView are ignored. isBaseMap becomes true if any map reports true from
        /// StartAsynAnimation, and that flag is passed to the activation call. With an empty
        /// sequence an empty list is registered.
        /// </summary>
        public static void PrepareToAnimation(IEnumerable<IResultView> rView, int sCount, bool enable = true)
        {
            var asyncMaps = new List<AsyncDrawingMap>();
            bool isBaseMap = false;
            foreach (var rMapView in rView.OfType<ResultMapView>())
            {
                if (rMapView.Map.StartAsynAnimation())
                    isBaseMap = true;
                asyncMaps.Add(rMapView.Map.MapControl);
            }
            
            // Deactivating before registering makes sure the manager never runs while its map list
            // is being replaced.
            AsyncAnimationManager.ActivateAsyncAnimation(false,0,1000,true);
            AsyncAnimationManager.RegisterAsyncAnimationMaps(asyncMaps);
            if (enable)
                AsyncAnimationManager.ActivateAsyncAnimation(true, sCount, 200, isBaseMap);
        }

        /// <summary>
        /// FindByType matches the runtime type of resultView, so the cache limit applies separately
        /// to each view type.
        /// </summary>
        public static void CloseSmartPart(WorkItem wItem, ISmartPartInfoProvider resultView)
        {
            var mdiWorkspace = wItem.Workspaces["ShellMdiContentWorkspace"];
            var rViews = wItem.SmartParts.FindByType(resultView.GetType()).ToArray();
            var view = rViews.FirstOrDefault(rView => rView == resultView);
            // The view is closed only when it is currently shown in the content workspace.
            if(view != null && mdiWorkspace.SmartParts.Contains(view))
                mdiWorkspace.Close(view);
            int closedViewCount = 0;
            foreach (var rView in rViews)
            {
                // The counter rises only for views that are not shown. For example, with five
                // hidden views of one type the counter reaches 1 to 5, the first three are kept
                // and the fourth and fifth are removed and disposed.
                if (!mdiWorkspace.SmartParts.Contains(rView) && ++closedViewCount > ViewCacheThreshold)
                {
                    wItem.SmartParts.Remove(rView);
                    (rView as Component)?.Dispose();
                }
            }
        }
        
        /// <summary>
        /// The new step count is read from AnimateService rather than from the event argument, and
        /// animation is restarted across all shown map views.
        /// </summary>
        [EventSubscription("topic://ResultViewModule/AnimationAxesChangingFromTSPlot", ThreadOption.Caller)]
        public void OnAnimationAxesChangingFromTsPlot(object sender, LANNOLOR.Services.EventArgs<AnimationTimeAxes> e)
        {
            var workspace = WorkItem.Workspaces["ShellMdiContentWorkspace"];
            var ani = AnimateService.Instance.CurrentAnimateInfo;
            if (ani != null && ani.Axes != null)
                PrepareToAnimation(workspace.SmartParts.OfType<ResultMapView>(), ani.Axes.StepsCount, true);
        }

        [EventSubscription("TimeSeriesPlot", ThreadOption.Caller)]
        public void OnTimeSeriesPlot(object sender, LANNOLOR.Services.EventArgs<IList<TSPlotData>> e)
        {
            var tsPlotData = e.Item;
            var targetWorkspace = WorkItem.Workspaces["ShellMdiContentWorkspace"];
            // Reuses a cached plot view that is not currently shown; a new one is created only
            // when none is free.
            var tsPlotView = WorkItem.SmartParts.FindByType<TSPlotView>().FirstOrDefault(view => !targetWorkspace.SmartParts.Contains(view));
            DateTime now = DateTime.Now;
            // The instance name is built from the current year, day of year, hour, minute, second
            // and millisecond, so it is unique only when views are created at least a millisecond
            // apart. Shown plots are never reused, so a new view is always shown alongside any
            // existing ones.
            string viewInstance = string.Format("TsPlotAtY{0}D{1}H{2}M{3}S{4}MS{5}", now.Year, now.DayOfYear, now.Hour, now.Minute, now.Second, now.Millisecond);
            if (tsPlotView == null)
            {
                tsPlotView = WorkItem.SmartParts.AddNew<TSPlotView>(viewInstance);
            }
            tsPlotView.PlotTimeSeries(tsPlotData);
            targetWorkspace.Show(tsPlotView);

            // The new plot is moved to the current animation step only if a shown map has dynamic
            // data, or if another plot is already shown.
            bool isDynamic = false;
            foreach (var rmView in targetWorkspace.SmartParts.OfType<ResultMapView>())
            {
                if (rmView.Map.HasDynamic)
                    isDynamic = true;
            }

            if (isDynamic || targetWorkspace.SmartParts.OfType<TSPlotView>().Count() > 1)
            {
                var ani = AnimateService.Instance.CurrentAnimateInfo;
                if (AnimateService.Instance.IsAnimated)
                    tsPlotView.HandleTimeStepMoved(null, new LANNOLOR.Services.EventArgs<AnimateInfo>(ani));
            }
        }

        [EventSubscription("topic://ResultView/ResultShow2Map", ThreadOption.Caller)]
        public void OnNewResultMap(object sender, NewResultMapArgs args)
        {
            var mapLayers = args.MapLayers;
            // Only the first layer of the event is displayed; an empty list does nothing.
            var mapLayer = mapLayers.FirstOrDefault();
            if (mapLayer == null)
                return;
            string viewInstance = null;
            var targetWorkspace = WorkItem.Workspaces["ShellMdiContentWorkspace"];
            // Same reuse rule as for plots: a hidden cached map view is used before a new one is
            // created with a timestamp name.
            var rMapView = WorkItem.SmartParts.FindByType<ResultMapView>().FirstOrDefault(view => !targetWorkspace.SmartParts.Contains(view));
            if (rMapView == null)
            {
                DateTime now = DateTime.Now;
                viewInstance = string.Format("ResultMapAtY{0}D{1}H{2}M{3}S{4}MS{5}", now.Year, now.DayOfYear, now.Hour, now.Minute, now.Second, now.Millisecond);

                rMapView = WorkItem.SmartParts.AddNew<ResultMapView>(viewInstance);
            }
            
            rMapView.ShowResult(mapLayer, true);
            targetWorkspace.Show(rMapView);

            var curAnimateInfo = AnimateService.Instance.CurrentAnimateInfo;
            if (curAnimateInfo != null && curAnimateInfo.Axes != null)
            {
                // When paused, the animation bar is reset before the maps are registered again, so
                // the new map starts in step with the others.
                if (AnimateService.Instance.AnimationState == AnimateState.Pausing)
                {
                    var resultTreeView = WorkItem.SmartParts.Get<ResultTreeView>(TsTreeTabViewName);
                    resultTreeView.AnimationBarReset();
                }
                // All shown map views, including the new one, are registered so the animation
                // drives them together.
                PrepareToAnimation(targetWorkspace.SmartParts.OfType<ResultMapView>(), curAnimateInfo.Axes.StepsCount, true);
            }
        }

        /// <summary>
        /// Builds the module's node in the project tree. The tree view is cleared first, so the
        /// exported TocNode starts empty for the new project. If the tree view is missing, the node
        /// is attached without TocNode.
        /// </summary>
        [EventSubscription("HookModuleToProjectRoot", ThreadOption.Caller)]
        public void HookModuleToProjectRoot(object sender, HookModuleEventArgs arg)
        {
            ResultRootNode resultRootNode = new ResultRootNode(null);
            var resultTreeView = WorkItem.SmartParts.Get<ResultTreeView>(TsTreeTabViewName);
            if(resultTreeView != null)
            {
                resultTreeView.ClearAll();
                resultRootNode.TocNode = resultTreeView.ExportTreeData();
            }

            arg.RootBackNode.AddSubNode(resultRootNode);
            // Registers the node under the result plugin key;
            // OnNotifyModuleUpateProjectDataBeforeSave later looks it up by that key.
            arg.RootBackNode.AttachModuleRootNode(ProjectFileReaderEnum.ResultViewPlguin, ModuleRootNodeModelType.ResultPlugin, resultRootNode);
        }

        [EventSubscription("NotifyUpdateModuleProjectDataBeforeSave", ThreadOption.Caller)]
        public void OnNotifyModuleUpateProjectDataBeforeSave(object sender, HookModuleEventArgs arg)
        {
            // The cast yields null if the node under the key is not a ResultRootNode, in which
            // case nothing is updated.
            ResultRootNode resultRootNode = arg.RootBackNode.GetModuleActiveRootBackNode(ProjectFileReaderEnum.ResultViewPlguin) as ResultRootNode;
            var resultTreeView = WorkItem.SmartParts.Get<ResultTreeView>(TsTreeTabViewName);

            if (resultRootNode != null && resultTreeView != null)
            {
                // Replaces the stored tree snapshot with the tree view's current state so the
                // saved project matches what is on screen.
                resultRootNode.TocNode = resultTreeView.ExportTreeData();
            }
        }

        [CommandHandler("SaveToAvi")]
        public void saveToAvi_ItemClick(object sender, System.EventArgs e)
        {
            var targetWorkspace = WorkItem.Workspaces["ShellMdiContentWorkspace"];
            // Takes a map view shown in the content workspace; closed views kept cached are
            // skipped. The export dialog is opened for it only when the animation has steps.
            var resultMapView = targetWorkspace.SmartParts.OfType<ResultMapView>().FirstOrDefault();
            if (resultMapView == null)
            {
                MessageBox.Show("There are no result map views, no animation can be found.");
                return;
            }
            if (AnimateService.Instance.StepsCount == 0)
            {
                MessageBox.Show("There are no animation steps.");
                return;
            }
            // The export form receives the same map view that passed the checks above.
            var form = new UtilTools.SaveAviFileForm(resultMapView);
            form.ShowDialog();
        }

        /// <summary>
        /// Restores only views that already exist in the WorkItem under the saved instance names;
        /// keys with no matching view are skipped. Each section value must be a dictionary, because
        /// the casts yield null otherwise.
        /// </summary>
        private  void _RestoreLayout(CommonLayoutManager layoutManager)
        {
            Dictionary<string, object> itemProperties = layoutManager.ItemLayoutProperties(_resultLayoutModuleSectionName);
            if (itemProperties != null)
            {
                foreach (var item in itemProperties)
                {
                    ResultMapView resultMapView = this.WorkItem.SmartParts.Get<ResultMapView>(item.Key);
                    if (resultMapView != null)
                    {
                        StyleAppearancePfsSerializer serializer = new StyleAppearancePfsSerializer();
                        // Styles are rebuilt against the target view and then applied to its map.
                        var styles = serializer.DeserializeStypeAppearance(resultMapView, item.Value as Dictionary<string, object>);
                        resultMapView.RestoreResultMap(styles); 
                    }
                }
            }

            // Restore Plotted Time Series 
            Dictionary<string, object> tsProperties = layoutManager.ItemLayoutProperties(_tsPlotLayoutModuleSectionName);
            if (tsProperties != null)
            {
                foreach (var item in tsProperties)
                {
                    TSPlotView tsPlotView = this.WorkItem.SmartParts.Get<TSPlotView>(item.Key);
                    if (tsPlotView != null)
                    {
                        // The plot view restores itself from the dictionary that ExportPloted
                        // produced when the layout was saved.
                        tsPlotView.Restore(item.Value as Dictionary<string, object>);
                    }
                }
            }
        } 

        /// <summary>
        /// e.Data true means restore and false means save. Nothing happens when the project has no
        /// layout manager.
        /// </summary>
        [EventSubscription("topic://Shell/ProjectItemsLayoutRestoreOrSave", ThreadOption.Caller)]
        public void ProjectLayoutHandle(object sender, LANNOLOR.Amelia.Infrastructure.Interface.EventArgs<bool> e) 
        {
            IProjectFileOperations projectOperations = WorkItem.Services.Get<IProjectFileOperations>();
            if (projectOperations.LayoutManager == null)
            {
                return;
            }

            if (e.Data == true) // Restore 
            {
                this._RestoreLayout(projectOperations.LayoutManager);
            }
            else // Serilaize
            {
                // Save Result Map Views 
                ICollection<ResultMapView> resultMapViews = this.WorkItem.SmartParts.FindByType<ResultMapView>();
                foreach (ResultMapView view in resultMapViews)
                {
                    string instanceUid = null; 
                    // SmartParts is searched for its key by matching the value; that key is the
                    // instance name that _RestoreLayout later passes to Get.
                    foreach(var kv in this.WorkItem.SmartParts)
                    {
                        if(kv.Value.Equals(view))
                        {
                            instanceUid = kv.Key;
                            break;
                        }
                    }
                    // Views without a name in the collection cannot be matched on restore, so they
                    // are not saved.
                    if(string.IsNullOrEmpty(instanceUid))
                    {
                        continue; 
                    }

                    StyleAppearancePfsSerializer serializer = new StyleAppearancePfsSerializer();                    
                    projectOperations.LayoutManager.AddItemPropertyValuePair(_resultLayoutModuleSectionName, instanceUid, serializer.SerializeStypeAppearance(view.GetMapLayers()));
                }

                // Save Plottet TimeSeries 
                ICollection<TSPlotView> tsPlotViews = this.WorkItem.SmartParts.FindByType<TSPlotView>();
                foreach (TSPlotView view in tsPlotViews)
                {
                    string instanceUid = null;
                    foreach (var kv in this.WorkItem.SmartParts)
                    {
                        if (kv.Value.Equals(view))
                        {
                            instanceUid = kv.Key;
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(instanceUid))
                    {
                        continue;
                    }

                    projectOperations.LayoutManager.AddItemPropertyValuePair(_tsPlotLayoutModuleSectionName, instanceUid, view.ExportPloted()); 
                } 
            } 
        } 
    }
}
