// Stand-in for the Smart Client infrastructure pieces of the Amelia shell: the work item
// controller, the controlled work item that builds its controller, the MVP presenter base, the log
// service contract and the data-carrying event arguments.
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Infrastructure.Interface
{
    public interface ILogService
    {
        void AddToView(string message, TraceEventType eventType);
    }

    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T data) { Data = data; }
        public T Data { get; }
    }

    public class WorkItemController
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }
        public virtual void Run() { }
    }

    public class ControlledWorkItem<TController> : WorkItem
    {
        public TController Controller { get; private set; }
        protected internal override void OnBuiltUp() => Controller = Items.AddNew<TController>();
    }

    public class Presenter<TView> : IDisposable where TView : class
    {
        private TView _view;

        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public TView View
        {
            get { return _view; }
            set { _view = value; OnViewSet(); }
        }

        protected virtual void OnViewSet() { }
        public virtual void OnViewReady() { }
        public virtual void OnCloseView() { }

        // Closes the view in whichever workspace of the work item (or its parents) shows it.
        public void CloseView()
        {
            for (var wi = WorkItem; wi != null; wi = wi.Parent)
            {
                var ws = wi.Workspaces.FirstOrDefault(w => w.SmartParts.Contains(_view));
                if (ws != null) { ws.Close(_view); return; }
            }
        }

        public virtual void Dispose() => WorkItem?.Teardown(this);
    }
}
