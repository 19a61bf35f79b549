using LANNOLOR.Amelia.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;

namespace LANNOLOR.Amelia.ResultView
{
    /// <summary>
    /// Composite UI module entry point for the result view.
    /// </summary>
    public class Module : ModuleInit
    {
        private readonly WorkItem _rootWorkItem;

        [InjectionConstructor]
        public Module([ServiceDependency] WorkItem rootWorkItem)
        {
            _rootWorkItem = rootWorkItem;
        }

        /// <summary>
        /// base.Load runs first so the base initialisation finishes before the child work item is
        /// created.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // spawn a child workitem to hold all the controller, services specific
            // to this module
            var childWorkItem = _rootWorkItem.WorkItems.AddNew<ControlledWorkItem<ModuleController>>();

            // Run the ModuleController class
            childWorkItem.Controller.Run();
        }
    }
}
