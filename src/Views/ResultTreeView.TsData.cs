using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.UtilTools;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;

namespace LANNOLOR.Amelia.ResultView.Views {
    public partial class ResultTreeView {
        /// <summary>
        /// Builds plot data for each series id from the root result data service.
        /// </summary>
        public IList<TSPlotData> GetTsDataAdd2TsPlot(IEnumerable<TsDataId> tsIds) {
            var dataset = _presenter.WorkItem.Services.Get<IDiscreteService<IResultDataset, string>>();
            return tsIds.Select(tsId => PlotDataHelper.GetPlotData(dataset, tsId)).ToList();
        }
    }
}
