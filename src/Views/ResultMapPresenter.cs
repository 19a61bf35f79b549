/*
 * Backs a result map window: it gives the window a title, passes modified-state changes to a
 * project status manager injected through CompositeUI's service dependency, and looks up a log
 * service from the work item on first use.
 */
using System;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.SysCommonModule.Interface.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace LANNOLOR.Amelia.ResultView.Views
{
    public class ResultMapPresenter : Presenter<IResultMapView>
    {
        private string _title;
        public string MapID { get; set; }
        public string MapTitle
        {
            get
            {
                // Built once and cached: MapID if it is set at first read, otherwise a
                // time-stamped label; later MapID changes don't alter it.
                return _title ?? (_title = MapID ?? string.Format("Result Map({0})", DateTime.Now.ToLongTimeString()));
            }
        }
        [ServiceDependency]
        public IProjectStatusManager ModuleStatus
        {
            set { _projectStatusManager = value; }
            get { return _projectStatusManager; }
        }

        private IProjectStatusManager _projectStatusManager;
        private ILogService _logger;
        public ILogService Logger
        {
            get { return _logger ?? (_logger = WorkItem.Services.Get<ILogService>()); }
        }

        public void SetModified(bool bModified = true)
        {
            // Needs ModuleStatus to have been injected first.
            _projectStatusManager.SetModified(bModified);
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // The type needs a parameterless constructor and must implement ISmartPartInfo, or the
            // cast throws.
            var info = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
            info.Title = MapTitle;
            info.Description = "Result map window";
            return info;
        }
    }
}
