/*
 * Contract for a result tree view that can export, reload and clear its TsTocRootNode data. It
 * also picks what to send onward: plot data for given ids, new time-series ids from a file, and
 * new result-map layers from a file.
 */
using System.Collections.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using LANNOLOR.Amelia.ResultView.Interface;

namespace LANNOLOR.Amelia.ResultView.Views
{
    public interface IResultTreeView
    {
        TsTocRootNode ExportTreeData();
        void ClearAll();
        void LoadTreeData(TsTocRootNode treeData);
        IList<TSPlotData> GetTsDataAdd2TsPlot(IEnumerable<TsDataId> tsIds);
        IList<TsDataId> GetNewItems2AddTsPlot(TsFileProperties tsFile);
        IList<ResultMapLayer> GetNewLayers2AddResultMap(TsFileProperties tsFile);
    }
}
