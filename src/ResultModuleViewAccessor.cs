/*
 * Looks up result views by name in the WorkItem's SmartParts and creates them on demand; WorkItem
 * must be set before either method is called.
 */
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.Views;
using Microsoft.Practices.CompositeUI;
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace LANNOLOR.Amelia.ResultView
{
    public class ResultModuleViewAccessor : IResultModuleViewAccessor
    {
        private WorkItem _workItem;

        public WorkItem WorkItem
        {
            get
            {
                return _workItem;
            }
            set
            {
                _workItem = value;
            }
        }

        public object GetViewFromName(string viewName)
        {
            // An existing SmartPart under the same name is reused, so one name maps to one view.
            return _workItem.SmartParts.Contains(viewName) ? this.WorkItem.SmartParts[viewName] : this.CreateViewFromName(viewName);
        }

        public object CreateViewFromName(string viewName)
        {
            object obj = null;

            // Both patterns are anchored only at the start, so text after the last digit group is
            // allowed: "ResultMapAtY1234D5H6M7S8x" matches the map pattern.
            Regex mapRegex = new Regex(@"^ResultMapAtY[0-9]{4}D[0-9]{1,3}H[0-9]{1,2}M[0-9]{1,2}S[0-9]{1,2}");
            Regex plotRegex = new Regex(@"^TsPlotAtY[0-9]{4}D[0-9]{1,3}H[0-9]{1,2}M[0-9]{1,2}S[0-9]{1,2}");
            if (mapRegex.IsMatch(viewName))
            {
                obj = _workItem.SmartParts.AddNew<ResultMapView>(viewName);
            }
            else if (plotRegex.IsMatch(viewName))
            {
                obj = this._workItem.SmartParts.AddNew<TSPlotView>(viewName);
            }
            else
            {
                ILogService logger = _workItem.Services.Get<ILogService>();
                logger.AddToView(String.Format("Flooding editor '{0}' has not been implemented yet.", viewName), TraceEventType.Warning);
            }

            return obj;
        }
    }
}
