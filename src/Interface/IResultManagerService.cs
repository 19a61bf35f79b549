using System.Collections.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Amelia.ResultView.Interface
{
    /// <summary>
    /// Gives other views the files opened in the result tree and the items or layers chosen there.
    /// </summary>
    public interface IResultManagerService
    {
        IList<TsFileProperties> GetAllTsFilesOpened();
        IList<TSPlotData> GetTsDataAdd2TsPlot(TsFileProperties tsFile);
        IList<ResultMapLayer> GetTsDataAdd2ResultMap(TsFileProperties tsFile);
    }
}
