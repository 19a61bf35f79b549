using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.ResultView.Interface
{
    /// <summary>
    /// Finds or creates the module's views by their smart part names.
    /// </summary>
    public interface IResultModuleViewAccessor
    {
        WorkItem WorkItem { get; set; }
        object GetViewFromName(string viewName);
        object CreateViewFromName(string viewName);
    }
}
