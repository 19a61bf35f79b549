/*
 * Hosts a result map with its layer table of contents in an MDI window and connects it to the
 * presenter, the result services and animation. The constructor wires the map's events: drops,
 * added items, time-series requests and animation target changes. Each handler looks up services
 * through the injected presenter's work item, so the presenter must be set before those events
 * fire. One stopwatch is shared by result loading and animation stepping to time them for the log.
 * Tree-node changes published by the result tree reach this view as an event subscription and can
 * close it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;
using LANNOLOR.Amelia.ResultView.Properties;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.UtilTools;
using LANNOLOR.Chart.Map.ResultMapViewThinkgeo.BackgroundLayers;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.Chart.TSPlot;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Services;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;
using Microsoft.Practices.ObjectBuilder;
using System.Drawing;
using LANNOLOR.Chart.Map.ResultMapWithToc;

namespace LANNOLOR.Amelia.ResultView.Views
{
   [SmartPart]
   public class ResultMapView : UserControl, IResultMapView, ISmartPartInfoProvider
   {
      private IContainer components;
      /// <summary>
      /// All map, layer and animation work goes to this control; the view itself keeps only the
      /// presenter, the stopwatch and Id.
      /// </summary>
      private ResultMapWithTocControl mapViewControl;

      public ResultMapView()

      {
         InitializeComponent();
         // Each subscription here targets the inner control or its map, which exist only after
         // InitializeComponent has run.
         mapViewControl.OnDroppedObject += mapViewControl_OnDroppedObject;
         mapViewControl.OnAddItem += mapViewControl_OnAddItem;
         mapViewControl.MapView.DisplayTsData += MapView_DisplayTsData;     
         mapViewControl.MapView.AnimationTargetChanged += MapView_AnimationTargetChanged; 
      }

      private void MapView_AnimationTargetChanged(object sender, EventArgs e)
      {
         // Only views docked in the MDI content workspace react; a view that is not there ignores
         // the change.
         var mdiWorkspace = _presenter.WorkItem.Workspaces["ShellMdiContentWorkspace"];
         if (!mdiWorkspace.SmartParts.Contains(this))
            return;

         var aniInfo = AnimateService.Instance.CurrentAnimateInfo;
         if (aniInfo == null || aniInfo.Axes == null) return;
         // When the animation is back at its initialized state, the tree view's animation bar is
         // reset before the views are prepared.
         if (AnimateService.Instance.AnimationState == AnimateState.Initialized)
         {
            // Update AnimationBar
            var resultTreeView = _presenter.WorkItem.Workspaces["LeftTabWorkspace"].SmartParts.
               OfType<ResultTreeView>().FirstOrDefault();
            if (resultTreeView != null)
               resultTreeView.AnimationBarReset();
         }

         // Prepares every result map view in the MDI workspace, not only this one, using the step
         // count of the current animation axes.
         ModuleController.PrepareToAnimation(
            mdiWorkspace.SmartParts.OfType<ResultMapView>(), aniInfo.Axes.StepsCount, true);
      }

      /// <summary>
      /// Requests the layers to add with a null file, where a drop passes the dropped file; only
      /// the first returned layer is displayed, and an empty result does nothing.
      /// </summary>
      void mapViewControl_OnAddItem(object sender, IStyleAppearance e)
      {
         var resultManagerService = _presenter.WorkItem.Services.Get<IResultManagerService>();
         var mLayers = resultManagerService.GetTsDataAdd2ResultMap(null);
         var mLayer = mLayers.FirstOrDefault();
         if (mLayer == null) return;
         mapViewControl.DisplayResult(mLayer,0);
      }
      public bool HasResultLayer(string file, NetElementType nType)
      {
         return mapViewControl.MapView.HasResultLayer(file, nType);
      }

      public void HandleAnimationStateChanged(object sender, EventArgs<AnimateState> e)
      {
         mapViewControl.HandleAnimateStateChange(e.Item);
         if (e.Item == AnimateState.AnimationStop)
            _stopWatch.Reset();
      }

      /// <summary>
      /// The stopwatch is started and stopped rather than restarted, so Elapsed accumulates across
      /// steps until an AnimationStop resets it or ShowResult restarts it, and each logged time is
      /// a running total. For example, steps taking 0.4 s and 0.6 s log 0.4 and then 1 under the
      /// #.## format.
      /// </summary>
      public void HandleTimeStepMoved(object sender, EventArgs<AnimateInfo> e)
      {
         _stopWatch.Start();
         mapViewControl.UpdateAnimationResult(e.Item, false);
         _stopWatch.Stop();
         _presenter.Logger.AddToView(
            string.Format("update Result Animation Step {0}: {1:#.##}s",
               e.Item.StepNo1, _stopWatch.Elapsed.TotalSeconds), TraceEventType.Verbose);
      }

      void mapViewControl_OnDroppedObject(object sender, DragEventArgs e)
      {
         // Only drags carrying a TsFileProperties object are handled; any other payload is
         // ignored.
         var tsFile = e.Data.GetData(typeof(TsFileProperties)) as TsFileProperties;
         if (tsFile == null) return;
         
         var resultManagerService = _presenter.WorkItem.Services.Get<IResultManagerService>();
         var mLayers = resultManagerService.GetTsDataAdd2ResultMap(tsFile);
         var mLayer = mLayers.FirstOrDefault();
         if (mLayer == null) return;
         mapViewControl.DisplayResult(mLayer,0);
      }

      [EventSubscription("topic://ResultView/ResultTreeNodeChanging", ThreadOption.UserInterface)]
      public void OnResultTreeNodeChanging(object sender, TsFileTreeNodeEventArgs e)
      {
         if (e.Action == TsNodeAction.Remove)
         {
            // A zero return from the removal closes the whole map view rather than leaving it
            // open.
            if (mapViewControl.UpdateTsFileRemoved(e.TsFile) == 0)
            {
               // remove MapView
               ModuleController.CloseSmartPart(_presenter.WorkItem, this);
            }
         }
         if (e.Action == TsNodeAction.Update)
         {
            mapViewControl.UpdateTsFileProperties(e.TsFile);
         }

         if (e.Action == TsNodeAction.Reload)
         {
            mapViewControl.MapView.ReloadTsFiles(e.TsFileList);
         }
      }


      void MapView_DisplayTsData(object sender, LANNOLOR.Services.EventArgs<TsDataId> e)
      {
         if (e.Item == null) return;
         var dataset = _presenter.WorkItem.Services.Get<IDiscreteService<IResultDataset, string>>();

         var plotDatas = new List<TSPlotData>();
         try
         {
            SplashScreenManager.ShowDefaultWaitForm(ParentForm, true,true, null, "Creating TS plot ...");
            plotDatas.Add(PlotDataHelper.GetPlotData(dataset, e.Item));
         }
         catch (KeyNotFoundException)
         {
            // A KeyNotFoundException means the item is missing from the result data; nothing is
            // plotted.
            MessageBox.Show(this,Resources.ResultTreeView_NewTsPlot_Data_error_in_result_file, Resources.MessageBox_Error,
                  MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
         }

         // The series is first offered to an active TS plot view in the MDI workspace; only if
         // that fails is the TimeSeriesPlot topic fired globally with the same list.
         if (!TSPlotView.TryAdd2Active(_presenter.WorkItem.Workspaces["ShellMdiContentWorkspace"], plotDatas))
            _presenter.WorkItem.RootWorkItem.EventTopics["TimeSeriesPlot"].FireEx(
               this, new LANNOLOR.Services.EventArgs<IList<TSPlotData>>(plotDatas), null, PublicationScope.Global);
      }

      /// <summary>
      /// Layers are restored against every TS file the result manager has open, not only the files
      /// the saved layers refer to.
      /// </summary>
      public void RestoreResultMap(IList<IStyleAppearance> savedLayers)
      {
         var resultManagerService = _presenter.WorkItem.Services.Get<IResultManagerService>();
         var tsFiles = resultManagerService.GetAllTsFilesOpened();
         
         mapViewControl.RestoreResultLayers(savedLayers, tsFiles);
      }
      private  readonly  Stopwatch _stopWatch = new Stopwatch();

      //Unique Id for request binding 
      public int Id;
      
      
      public void ShowResult(ResultMapLayer mLayer,bool reset)
      {
         // Restart zeroes the stopwatch shared with animation stepping, so the load time is
         // measured from here even if steps had built up time.
         _stopWatch.Restart();
         SplashScreenManager.ShowDefaultWaitForm(ParentForm, true, true, null, "Creating result map/layer ...");
         if (reset)
         {
            // With reset set, the layers already shown are cleared before the new layer is
            // displayed.
            mapViewControl.ClearAll();
         }
         // Id is overwritten on every call with the shown layer's hash code, so it identifies only
         // the most recently shown layer.
         Id = mLayer.GetHashCode();
         mapViewControl.DisplayResult(mLayer,0);
         SplashScreenManager.CloseForm(false);
         _stopWatch.Stop();
         _presenter.Logger.AddToView(string.Format("Create/load result map/layer: {0:#.##}s", _stopWatch.Elapsed.TotalSeconds), TraceEventType.Verbose);
      }

      public void ActivateIdSelector(string file, TsItemSet tsItem,Func<IList<TsDataId>, bool> callBack)
      {
         mapViewControl.MapView.ActivateIdSelector(file, tsItem,callBack);
      }
      public IEnumerable<IStyleAppearance> GetMapLayers()
      {

         return mapViewControl.GetMapLayers();
      }
      public BackgroundLayer AddBackgroundLayer(string path, BackLayerType layerType)
      {
         return mapViewControl.MapView.BackLayersMng.AddBackLayer(path,layerType, null, 1);
      }

      public Rectangle GetAnimationRectangle()
      {
         return mapViewControl.MapView.DisplayRectangle;
      }

      public void DrawToBitmap(Bitmap bitmap)
      {
         // Captures the same DisplayRectangle that GetAnimationRectangle reports, so a bitmap
         // sized to that rectangle matches the captured area.
         mapViewControl.MapView.DrawToBitmap(bitmap, mapViewControl.MapView.DisplayRectangle);
      }

      public LANNOLOR.Chart.Map.ResultMapViewThinkgeo.ResultMapView Map
      {
         get { return mapViewControl.MapView; }
      }

      private ResultMapPresenter _presenter;
      [CreateNew]
      public ResultMapPresenter Presenter
      {
         // Setting the presenter also registers this control as its view; the CreateNew attribute
         // has the builder create a fresh presenter for each view.
         set
         {
            _presenter = value;
            _presenter.View = this;
         }
      }
      /// <summary>
      ///returns the title of the MapView
      /// </summary>
      public string MapTitle
      {
         get { return _presenter.MapTitle;}
      }

      public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
      {
         return _presenter.GetSmartPartInfo(smartPartInfoType);
      }

      public void Clear()
      {
         mapViewControl.ClearAll();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// The map control is docked to fill the view, so the view's size sets the map's size.
      /// </summary>
      private void InitializeComponent()
      {
         mapViewControl = new ResultMapWithTocControl();
         SuspendLayout();
         mapViewControl.BorderStyle = BorderStyle.FixedSingle;
         mapViewControl.Dock = DockStyle.Fill;
         mapViewControl.Location = new Point(0, 0);
         mapViewControl.Name = "mapView1";
         mapViewControl.Size = new Size(813, 489);
         mapViewControl.TabIndex = 2;
         AutoScaleDimensions = new SizeF(6F, 13F);
         AutoScaleMode = AutoScaleMode.Font;
         Controls.Add(mapViewControl);
         Name = "ResultMapView";
         Size = new Size(813, 489);
         ResumeLayout(false);
      }
   }
}
