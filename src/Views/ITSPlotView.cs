/*
 * Contract for a view that draws a batch of TSPlotData series handed to it.
 */
using System.Collections.Generic;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Amelia.ResultView.Views
{
    public interface ITSPlotView
    {
        void PlotTimeSeries(IEnumerable<TSPlotData> plotData);
    }
}
