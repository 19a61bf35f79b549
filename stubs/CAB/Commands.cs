// Stand-in for the Composite UI Application Block commands: a named command runs its
// [CommandHandler] methods when one of its invokers raises the hooked event.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Microsoft.Practices.CompositeUI.Commands
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandHandlerAttribute : Attribute
    {
        public CommandHandlerAttribute(string commandName) { CommandName = commandName; }
        public string CommandName { get; }
    }

    public class Command
    {
        private readonly List<KeyValuePair<object, MethodInfo>> _handlers = new List<KeyValuePair<object, MethodInfo>>();

        public Command(string name) { Name = name; }
        public string Name { get; }

        internal void Add(object target, MethodInfo method) => _handlers.Add(new KeyValuePair<object, MethodInfo>(target, method));
        internal void Remove(object target) => _handlers.RemoveAll(h => h.Key == target);

        // Hooks any (object, TArgs) event of the invoker; TArgs binds contravariantly to object.
        public void AddInvoker(object invoker, string eventName)
        {
            var ev = invoker.GetType().GetEvent(eventName);
            var m = typeof(Command).GetMethod(nameof(OnInvoked), BindingFlags.NonPublic | BindingFlags.Instance);
            ev.AddEventHandler(invoker, Delegate.CreateDelegate(ev.EventHandlerType, this, m));
        }

        private void OnInvoked(object sender, object e) => Execute(sender, e as EventArgs ?? EventArgs.Empty);

        public void Execute() => Execute(this, EventArgs.Empty);

        private void Execute(object sender, EventArgs e)
        {
            foreach (var h in _handlers.ToArray())
            {
                try { h.Value.Invoke(h.Key, new object[] { sender, e }); }
                catch (TargetInvocationException x) { ExceptionDispatchInfo.Capture(x.InnerException).Throw(); }
            }
        }
    }
}
