// Stand-in for the Composite UI Application Block event broker: named topics shared from the root
// work item, [EventSubscription] methods as subscribers, publication scopes, UI-thread delivery,
// and subscriber exceptions gathered into one EventTopicException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    /// <summary>
    /// This stub has only Caller and UserInterface, while the CAB enum has Publisher, Background
    /// and UserInterface, so background-thread delivery has no counterpart here.
    /// </summary>
    public enum ThreadOption { Caller, UserInterface }

    public enum PublicationScope { Global, WorkItem, Descendants }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic) { Topic = topic; }
        public EventSubscriptionAttribute(string topic, ThreadOption option) { Topic = topic; ThreadOption = option; }
        public string Topic { get; }
        public ThreadOption ThreadOption { get; set; }
    }

    public class EventTopicException : Exception
    {
        public EventTopicException(EventTopic topic, IList<Exception> exceptions)
            : base("Subscribers of topic '" + topic.Name + "' threw: " + exceptions[0].Message, exceptions[0])
        {
            Topic = topic;
            Exceptions = new ReadOnlyCollection<Exception>(exceptions);
        }
        public EventTopic Topic { get; }
        public ReadOnlyCollection<Exception> Exceptions { get; }
    }

    public class EventTopic
    {
        private class Sub
        {
            public object Target; public MethodInfo Method; public WorkItem WorkItem; public ThreadOption Option;
            public SynchronizationContext Context; public int Thread;
        }

        private readonly List<Sub> _subs = new List<Sub>();

        public EventTopic(string name) { Name = name; }
        public string Name { get; }

        internal void Add(object target, MethodInfo method, WorkItem wi, ThreadOption option) =>
            _subs.Add(new Sub { Target = target, Method = method, WorkItem = wi, Option = option, Context = SynchronizationContext.Current, Thread = Thread.CurrentThread.ManagedThreadId });

        internal void Remove(object target) => _subs.RemoveAll(s => s.Target == target);

        public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            var errors = new List<Exception>();
            foreach (var s in _subs.ToArray())
            {
                if (!_subs.Contains(s) || scope != PublicationScope.Global && !Reaches(s.WorkItem, workItem, scope)) continue;
                SendOrPostCallback call = _ =>
                {
                    try { s.Method.Invoke(s.Target, new object[] { sender, e }); }
                    catch (TargetInvocationException x) { errors.Add(x.InnerException); }
                    catch (Exception x) { errors.Add(x); }
                };
                if (s.Option == ThreadOption.UserInterface && s.Context != null && s.Thread != Thread.CurrentThread.ManagedThreadId)
                    s.Context.Send(call, null);
                else
                    call(null);
            }
            if (errors.Count > 0) throw new EventTopicException(this, errors);
        }

        private static bool Reaches(WorkItem subscriber, WorkItem publisher, PublicationScope scope)
        {
            for (var w = subscriber; w != null && publisher != null; w = scope == PublicationScope.Descendants ? w.Parent : null)
                if (w == publisher) return true;
            return false;
        }
    }
}
