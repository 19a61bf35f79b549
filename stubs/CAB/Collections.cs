// Stand-in for the Composite UI Application Block collections: managed objects (items, smart parts,
// child work items) by id, services by type (looked up through the parents), workspaces by name
// (through the parents), event topics and commands by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace Microsoft.Practices.CompositeUI.Collections
{
    public class ManagedObjectCollection<T> : IEnumerable<KeyValuePair<string, T>> where T : class
    {
        private readonly WorkItem _wi;
        private readonly List<KeyValuePair<string, T>> _items = new List<KeyValuePair<string, T>>();

        internal ManagedObjectCollection(WorkItem wi) { _wi = wi; }

        public int Count => _items.Count;
        public T this[string id] => _items.FirstOrDefault(p => p.Key == id).Value;
        public bool Contains(string id) => _items.Any(p => p.Key == id);
        public TT Get<TT>(string id) where TT : T => this[id] is TT t ? t : default(TT);

        public TT AddNew<TT>() where TT : T => AddNew<TT>(Guid.NewGuid().ToString());
        public TT AddNew<TT>(string id) where TT : T
        {
            Check(id);
            var o = (TT)Builder.Build(typeof(TT), _wi);
            _items.Add(new KeyValuePair<string, T>(id, o));
            return o;
        }

        public void Add(T item) => Add(item, Guid.NewGuid().ToString());
        public void Add(T item, string id)
        {
            Check(id);
            Builder.BuildUp(item, _wi);
            _items.Add(new KeyValuePair<string, T>(id, item));
        }

        public void Remove(T item)
        {
            if (_items.RemoveAll(p => ReferenceEquals(p.Value, item)) > 0)
                _wi.Teardown(item);
        }

        public ICollection<TT> FindByType<TT>() => _items.Select(p => p.Value).OfType<TT>().ToList();
        public ICollection<T> FindByType(Type type) => _items.Select(p => p.Value).Where(type.IsInstanceOfType).ToList();

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator() => _items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Check(string id)
        {
            if (Contains(id)) throw new ArgumentException("An object with id '" + id + "' is already in the collection.");
        }
    }

    public class ServiceCollection
    {
        private readonly WorkItem _wi;
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        internal ServiceCollection(WorkItem wi) { _wi = wi; }

        public void Add<T>(T service) => Add(typeof(T), service);
        /// <summary>
        /// A type that is already registered is silently replaced here, while the CAB
        /// ServiceCollection throws an ArgumentException when a service of that type already
        /// exists.
        /// </summary>
        public void Add(Type type, object service) => _services[type] = service;

        public TService AddNew<TService, TRegisterAs>() where TService : TRegisterAs
        {
            var o = (TService)Builder.Build(typeof(TService), _wi);
            Add(typeof(TRegisterAs), o);
            return o;
        }

        public T Get<T>() => (T)Get(typeof(T));
        public object Get(Type type) => _services.TryGetValue(type, out var s) ? s : _wi.Parent?.Services.Get(type);
    }

    public class WorkspaceCollection : IEnumerable<IWorkspace>
    {
        private readonly WorkItem _wi;
        private readonly Dictionary<string, IWorkspace> _spaces = new Dictionary<string, IWorkspace>();

        internal WorkspaceCollection(WorkItem wi) { _wi = wi; }

        /// <summary>
        /// A name that is already taken is silently replaced here, while CAB rejects a duplicate
        /// workspace name with an exception.
        /// </summary>
        public void Add(IWorkspace workspace, string name) => _spaces[name] = workspace;
        public IWorkspace this[string name] => _spaces.TryGetValue(name, out var w) ? w : _wi.Parent?.Workspaces[name];

        public IEnumerator<IWorkspace> GetEnumerator() => _spaces.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EventTopicCollection : IEnumerable<EventTopic>
    {
        private readonly Dictionary<string, EventTopic> _topics = new Dictionary<string, EventTopic>();
        public EventTopic this[string name] => _topics.TryGetValue(name, out var t) ? t : _topics[name] = new EventTopic(name);
        public IEnumerator<EventTopic> GetEnumerator() => _topics.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CommandCollection : IEnumerable<Command>
    {
        private readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>();
        public Command this[string name] => _commands.TryGetValue(name, out var c) ? c : _commands[name] = new Command(name);
        public IEnumerator<Command> GetEnumerator() => _commands.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
