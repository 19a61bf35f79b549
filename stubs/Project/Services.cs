// Stand-in for the Amelia shell services the module uses: SysCommonModule's project status manager and
// SimulationModule's "simulation finished" event arguments.
using System;
using System.Collections.Generic;

namespace LANNOLOR.Amelia.SysCommonModule.Interface.Services
{
    public interface IProjectStatusManager
    {
        bool Modified { get; }
        event EventHandler ModifiedChanged;
        void SetModified(bool modified);
    }

    public class ProjectStatusManager : IProjectStatusManager
    {
        public bool Modified { get; private set; }
        public event EventHandler ModifiedChanged;

        public void SetModified(bool modified)
        {
            bool changed = Modified != modified;
            Modified = modified;
            if (changed) ModifiedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace LANNOLOR.Amelia.SimulationModule.Interface.EventArgs
{
    public class RunSimEndEventArgs : System.EventArgs
    {
        public RunSimEndEventArgs(IEnumerable<string> resultFilePaths) { ResultFilePaths = resultFilePaths; }
        public IEnumerable<string> ResultFilePaths { get; }
    }
}
