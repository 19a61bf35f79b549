// Stand-in for the Composite UI Application Block core: WorkItem (a container of objects, smart
// parts, services, workspaces, event topics, commands and UI sites, with a parent chain), its
// object builder (constructor/property injection, event and command wiring), ModuleInit and
// ServiceDependencyAttribute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Practices.CompositeUI.Collections;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.CompositeUI
{
    /// <summary>
    /// This attribute has no Type or Required properties here, while the CAB attribute has both.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public class ServiceDependencyAttribute : Attribute { }

    /// <summary>
    /// Only Load is offered here, while the CAB ModuleInit also has a virtual AddServices.
    /// </summary>
    public class ModuleInit
    {
        public virtual void Load() { }
    }

    /// <summary>
    /// This WorkItem has no Run, Activate, Terminate, State or Dispose, while the CAB class has
    /// them all.
    /// </summary>
    public class WorkItem
    {
        private EventTopicCollection _topics;
        private CommandCollection _commands;
        internal readonly Dictionary<object, List<object>> Made = new Dictionary<object, List<object>>();

        public WorkItem()
        {
            Items = new ManagedObjectCollection<object>(this);
            SmartParts = new ManagedObjectCollection<object>(this);
            WorkItems = new ManagedObjectCollection<WorkItem>(this);
            Services = new ServiceCollection(this);
            Workspaces = new WorkspaceCollection(this);
            UIExtensionSites = new UIExtensionSiteCollection(this);
        }

        public WorkItem Parent { get; internal set; }
        public WorkItem RootWorkItem => Parent == null ? this : Parent.RootWorkItem;
        public ManagedObjectCollection<object> Items { get; }
        public ManagedObjectCollection<object> SmartParts { get; }
        public ManagedObjectCollection<WorkItem> WorkItems { get; }
        public ServiceCollection Services { get; }
        public WorkspaceCollection Workspaces { get; }
        public UIExtensionSiteCollection UIExtensionSites { get; }
        public EventTopicCollection EventTopics => Parent != null ? Parent.EventTopics : _topics ?? (_topics = new EventTopicCollection());
        public CommandCollection Commands => Parent != null ? Parent.Commands : _commands ?? (_commands = new CommandCollection());

        // Called once the builder has set Parent and injected this work item.
        protected internal virtual void OnBuiltUp() { }

        // Drops the subscriptions and command handlers of o and of what was created for it.
        internal void Teardown(object o)
        {
            foreach (var t in EventTopics) t.Remove(o);
            foreach (var c in Commands) c.Remove(o);
            if (Made.TryGetValue(o, out var made))
            {
                Made.Remove(o);
                foreach (var m in made) Teardown(m);
            }
        }
    }

    internal static class Builder
    {
        public static object Build(Type type, WorkItem wi)
        {
            var ctors = type.GetConstructors();
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectionConstructorAttribute), false))
                ?? ctors.FirstOrDefault(c => c.GetParameters().Length == 0) ?? ctors.Single();
            var made = new List<object>();
            var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType, p.IsDefined(typeof(CreateNewAttribute), false), wi, made)).ToArray();
            object o = null;
            try { o = ctor.Invoke(args); }
            catch (TargetInvocationException x) { ExceptionDispatchInfo.Capture(x.InnerException).Throw(); }
            return BuildUp(o, wi, made);
        }

        public static object BuildUp(object o, WorkItem wi, List<object> made = null)
        {
            var child = o as WorkItem;
            if (child != null && child != wi) { child.Parent = wi; wi = child; }
            made = made ?? new List<object>();
            foreach (var p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                bool cn = p.IsDefined(typeof(CreateNewAttribute), true);
                if (!p.CanWrite || !cn && !p.IsDefined(typeof(ServiceDependencyAttribute), true)) continue;
                var v = Resolve(p.PropertyType, cn, wi, made);
                // A dependency with no registered service is left unset here, and a constructor
                // parameter gets null, while in CAB a required [ServiceDependency] with no service
                // throws a ServiceMissingException.
                if (v != null) p.SetValue(o, v);
            }
            if (made.Count > 0) wi.Made[o] = made;
            foreach (var m in o.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                foreach (EventSubscriptionAttribute a in m.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                    wi.EventTopics[a.Topic].Add(o, m, wi, a.ThreadOption);
                foreach (CommandHandlerAttribute a in m.GetCustomAttributes(typeof(CommandHandlerAttribute), true))
                    wi.Commands[a.CommandName].Add(o, m);
            }
            child?.OnBuiltUp();
            return o;
        }

        private static object Resolve(Type t, bool createNew, WorkItem wi, List<object> made)
        {
            if (createNew)
            {
                var o = Build(t, wi);
                made.Add(o);
                return o;
            }
            return typeof(WorkItem).IsAssignableFrom(t) && t.IsInstanceOfType(wi) ? wi : wi.Services.Get(t);
        }
    }
}
