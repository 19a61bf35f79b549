/*
 * Answers result queries from other modules by delegating to the result tree view passed to
 * Initialize, which must be called before any other method.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Amelia.ResultView
{
    class ResultManagerService : IResultManagerService
    {
        private IResultTreeView _treeviewHook;
        public void Initialize(IResultTreeView hook)
        {
            _treeviewHook = hook;
        }

        public IList<TsFileProperties> GetAllTsFilesOpened()
        {
            TsTocRootNode root = _treeviewHook.ExportTreeData();
            var tsFileNodes = root.GetAllTsFileNodes();
            // Returns the GetClone result of each file node's properties, one entry per file node
            // found in the exported tree.
            return tsFileNodes.Select(fNode => fNode.FileProperties.GetClone()).ToList();
        }

        public IList<TSPlotData> GetTsDataAdd2TsPlot(TsFileProperties tsFile)
        {
            // Two steps: the view first picks the ids of items not yet added for this file, then
            // returns plot data for just those ids.
            var newTsDataIds = _treeviewHook.GetNewItems2AddTsPlot(tsFile);
            return _treeviewHook.GetTsDataAdd2TsPlot(newTsDataIds);
        }

        public IList<ResultMapLayer> GetTsDataAdd2ResultMap(TsFileProperties tsFile)
        {
            return _treeviewHook.GetNewLayers2AddResultMap(tsFile);
        }
    }
}
