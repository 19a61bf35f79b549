/*
 * Presents the result tree view in a tab and answers the shared selection service for it. Once the
 * view is set, it subscribes to the selection service's three requests and builds a map from
 * geometry table names to network element types. The selection handlers use that map to translate
 * between per-table selections, held in the map or the data tables, and selections keyed by
 * element type. On a project update it links the result back nodes' TOC nodes into one tree and
 * loads the root into the view; on project closing it clears the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultViewModule.ResultBackNode;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using LANNOLOR.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;
using LANNOLOR.Amelia.SysCommonModule.Interface.Services;

namespace LANNOLOR.Amelia.ResultView.Views
{
   /// <summary>
   /// A tree view control presenter
   /// </summary>
   public class ResultTreePresenter : Presenter<IResultTreeView>
   {
      /// <summary>
      /// Maps each geometry table name to its element type. Its keys are used with the map and the
      /// data tables, and its values are used to fill or read selection data keyed by element type.
      /// It is built in OnViewSet, so the selection handlers depend on the view having been set.
      /// </summary>
      private IDictionary<string, NetElementType> _geometryTablesDic;
      IProjectStatusManager _projectStatusManager;
      [ServiceDependency]
      public IProjectStatusManager ModuleStatus
      {
         get { return _projectStatusManager; }
         set { _projectStatusManager = value; }
      }

      /// <summary>
      /// Called when the view has been set.
      /// </summary>
      protected override void OnViewSet()
      {
         // The handlers attach to a singleton service, so they answer selection requests raised
         // through that shared instance.
         SelectionService.Instance.GetSelectionIDs += GetSelectionIDs;
         SelectionService.Instance.GetSelection += GetSelection;
         SelectionService.Instance.ShowSelection += ShowSelection;
         _geometryTablesDic = new Dictionary<string, NetElementType>
         {
            {"msm_Node",      NetElementType.Node      },
            {"msm_Link",      NetElementType.Link      },
            {"msm_Catchment", NetElementType.Catchment },
            {"msm_Pump",      NetElementType.Pump      },
            {"msm_Weir",      NetElementType.Weir      },
            {"msm_Valve",     NetElementType.Valve     },
            {"msm_Orifice",   NetElementType.Orifice   }
         };
      }

      private void ShowSelection(object sender, LANNOLOR.Services.EventArgs<SelectionData> e)
      {
         var mapProvider = WorkItem.Services.Get<IMapViewAccessor>();
         if (mapProvider == null) return;

         var dataProvider = WorkItem.Services.Get<DataModule.Interface.Services.IDataTableContainer>();
         if (dataProvider == null) return;

         var selData = e.Item.Data;
         // The map selection is cleared first, so tables missing from the selection data end up
         // with nothing selected.
         mapProvider.ClearSelection(null);
         foreach (var netTable in _geometryTablesDic.Where(netTable => selData.ContainsKey(netTable.Value)))
         {
            mapProvider.SetSelectionMuids(netTable.Key, selData[netTable.Value].ToList());
         }
      }

      private void GetSelection(object sender, LANNOLOR.Services.EventArgs<SelectionData> e)
      {
         string id = e.Item.ID;

         var data = e.Item.Data;
         // A non-null ID reads that named selection from the m_Selection table; a null ID reads
         // the current map selection instead. Either way one entry is added per geometry table,
         // seven in all, even when a table has nothing selected.
         if (id != null)
         {
            var dataProvider = WorkItem.Services.Get<DataModule.Interface.Services.IDataTableContainer>();
            if (dataProvider == null) return;

            foreach (var netTable in _geometryTablesDic)
            {
               var sel = ((DataModule.Interface.Services.IMSSelectionTable)dataProvider["m_Selection"]).GetSelectionForTable(id, netTable.Key);
               data.Add(netTable.Value, sel);
            }
         }
         else
         {
            var mapProvider = WorkItem.Services.Get<IMapViewAccessor>();
            if (mapProvider == null) return;
            foreach (var netTable in _geometryTablesDic)
            {
               var sel = mapProvider.GetSelectedMuids(netTable.Key);
               data.Add(netTable.Value, sel);
            }
         }
      }                                                  

      private void GetSelectionIDs(object sender, LANNOLOR.Services.EventArgs<IList<string>> e)
      {
         var dataProvider = WorkItem.Services.Get<DataModule.Interface.Services.IDataTableContainer>();
         // Without a container or a loaded data source, the caller's list is left unchanged.
         if (dataProvider == null || dataProvider.DataSource == null) return;
         var selList = ((DataModule.Interface.Services.IMSSelectionTable)dataProvider["m_Selection"]).GetSelectionList();
         foreach (var selection in selList)
         {
            e.Item.Add(selection);
         }
      }

      public void SetModified(bool bModified = true)
      {
         _projectStatusManager.SetModified(bModified);
      }
      /// <summary>
      /// Demands the tab info.
      /// </summary>
      /// <param name="smartPartInfoType">Type of the smart part info.</param>
      /// <returns></returns>
      public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
      {
         // Activator creates the requested type, but only a TabSmartPartInfo or a subclass is
         // filled in; any other type yields null.
         var spi = Activator.CreateInstance(smartPartInfoType) as TabSmartPartInfo;
         if (spi != null)
         {
            spi.Title = "Result manager";
            spi.Description = "TS File TOC";
            spi.ActivateTab = false;
            spi.Position = TabPosition.End;
         }
         return spi;
      }

      /// <summary>
      /// Called when the project is closing.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The EventArgs instance containing the event data.</param>
      [EventSubscription("topic://Shell/ProjectClosing", ThreadOption.UserInterface)]
      public void OnProjectClosing(object sender, EventArgs e)
      {
         View.ClearAll();
      }

      [EventSubscription("topic://Shell/PreProjcetUpdated", ThreadOption.UserInterface)]
      public void OnPreProjectUpdated(object sender, OpenOrNewProjectEventArgs e)
      {
         var resultRootNode =
            e.RootBackNode.GetModuleActiveRootBackNode(ProjectFileReaderEnum.ProjectResult) as IResultBackNode;
         // The TOC tree is built from the back nodes before the view loads it, so the view
         // receives a fully linked root.
         _BuildTocTreeFromBackNode(resultRootNode);
         // A project without a result root node loads an empty tree.
         View.LoadTreeData(resultRootNode?.TocNode as TsTocRootNode);
      }

      /// <summary>
      /// Walks the back nodes depth-first, appending each child's TOC node to its parent's TOC
      /// node. For a root with child A, and A with child B, A's TOC node is added to the root's and
      /// then B's is added to A's. A node whose TOC node is null gets no children linked beneath
      /// it.
      /// </summary>
      private void _BuildTocTreeFromBackNode(IResultBackNode rootResultBackNode)
      {
         if (rootResultBackNode != null && rootResultBackNode.TocNode != null)
         {
            for (int i = 0; i < rootResultBackNode.GetSubNodeCount(); i++)
            {
               var pResultNode = rootResultBackNode.GetSubNode(i) as IResultBackNode;
               rootResultBackNode.TocNode.Add(pResultNode.TocNode);
               _BuildTocTreeFromBackNode(pResultNode);
            }
         }
      }
   }
}
