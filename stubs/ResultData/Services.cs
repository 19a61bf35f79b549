// Stand-in for the LANNOLOR.Services support library (generic event args, discrete services, the
// service locator, the selection exchange), its TimeSeries container and the Mike1D value-type enum.
using System;
using System.Collections.Generic;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Services
{
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T item) { Item = item; }
        public T Item { get; }
    }

    public interface IDiscreteService<TItem, TKey>
    {
        TItem Get(TKey key);
    }

    public static class ServiceLocator
    {
        static readonly Dictionary<string, object> Services = new Dictionary<string, object>();
        public static void Register(string key, object service) { lock (Services) Services[key] = service; }
        public static T Get<T>(string key)
        {
            lock (Services) return Services.TryGetValue(key, out var s) ? (T)s : default(T);
        }
    }

    public class SelectionData
    {
        public SelectionData(string id) { ID = id; }
        public string ID { get; }
        public IDictionary<NetElementType, IList<string>> Data { get; } = new Dictionary<NetElementType, IList<string>>();
    }

    public class SelectionService
    {
        public static SelectionService Instance { get; } = new SelectionService();
        public event EventHandler<EventArgs<IList<string>>> GetSelectionIDs;
        public event EventHandler<EventArgs<SelectionData>> GetSelection;
        public event EventHandler<EventArgs<SelectionData>> ShowSelection;

        public IList<string> RequestSelectionIDs()
        {
            var ids = new List<string>();
            GetSelectionIDs?.Invoke(this, new EventArgs<IList<string>>(ids));
            return ids;
        }

        public SelectionData RequestSelection(string id)
        {
            var sel = new SelectionData(id);
            GetSelection?.Invoke(this, new EventArgs<SelectionData>(sel));
            return sel;
        }

        public void RequestShowSelection(SelectionData selection)
        {
            ShowSelection?.Invoke(this, new EventArgs<SelectionData>(selection));
        }
    }
}

namespace LANNOLOR.Services.TimeSeries
{
    public class TimeValues<TValue>
    {
        public IList<DateTime> DateTimes { get; set; }
        public IList<TValue> Values { get; set; }
    }

    public class TimeSeries<TKey, TValue>
    {
        public TKey Id { get; set; }
        public string Unit { get; set; }
        public TimeSeriesDataType DataType { get; set; }
        public TimeValues<TValue> Data { get; set; }
    }
}

namespace LANNOLOR.Mike1D.Generic
{
    public enum TimeSeriesDataType { Instantaneous, Accumulated, StepAccumulated, MeanStepBackward, MeanStepForward }
}
