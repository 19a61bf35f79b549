// Stand-in for the Composite UI Application Block UI extension sites: named sites (seen from child
// work items) that add UI items to their element through an adapter.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Practices.CompositeUI.UIElements
{
    public interface IUIElementAdapter
    {
        object Add(object uiElement);
        void Remove(object uiElement);
    }

    public class UIExtensionSite
    {
        private readonly IUIElementAdapter _adapter;
        public UIExtensionSite(IUIElementAdapter adapter) { _adapter = adapter; }

        public TElement Add<TElement>(TElement uiElement)
        {
            _adapter.Add(uiElement);
            return uiElement;
        }

        public void Remove(object uiElement) => _adapter.Remove(uiElement);
    }

    public class UIExtensionSiteCollection
    {
        private readonly WorkItem _wi;
        private readonly Dictionary<string, UIExtensionSite> _sites = new Dictionary<string, UIExtensionSite>();

        internal UIExtensionSiteCollection(WorkItem wi) { _wi = wi; }

        public UIExtensionSite this[string name] =>
            _sites.TryGetValue(name, out var s) ? s
            : _wi.Parent != null ? _wi.Parent.UIExtensionSites[name]
            : throw new KeyNotFoundException("No UI extension site named '" + name + "' is registered.");

        /// <summary>
        /// Here any element that is not itself an adapter is wrapped in ControlAdapter, while CAB
        /// picks an adapter from its registered adapter factories and throws when none fits the
        /// element.
        /// </summary>
        public void RegisterSite(string name, object element) =>
            _sites[name] = new UIExtensionSite(element as IUIElementAdapter ?? new ControlAdapter(element));

        // A ToolStrip takes ToolStripItems, any Control takes Controls.
        private class ControlAdapter : IUIElementAdapter
        {
            private readonly object _element;
            public ControlAdapter(object element) { _element = element; }

            public object Add(object item)
            {
                if (_element is ToolStrip ts && item is ToolStripItem ti) ts.Items.Add(ti);
                else ((Control)_element).Controls.Add((Control)item);
                return item;
            }

            public void Remove(object item)
            {
                if (_element is ToolStrip ts && item is ToolStripItem ti) ts.Items.Remove(ti);
                else ((Control)_element).Controls.Remove((Control)item);
            }
        }
    }
}
