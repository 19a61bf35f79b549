// Stand-in for the Amelia project back-node tree (Infrastructure.Interface back-node interfaces, project/hook event args,
// SharedComponents.BackNode base classes and the project root node): a tree of nodes whose saved data is keyed by section name.
using System.Collections.Generic;
using LANNOLOR.Amelia.Infrastructure.Interface.Interface;
using LANNOLOR.Amelia.ProjectNodeData.Interface;

namespace LANNOLOR.Amelia.Infrastructure.Interface.Interface
{
    public interface IBackNode
    {
        IBackNode ParentNode { get; }
        string NodeSectionName { get; }
        IProjectData BackNodeProjectData { get; set; }
        void AddSubNode(IBackNode node);
        int GetSubNodeCount();
        IBackNode GetSubNode(int index);
    }

    // A module's root node: its sub-nodes' data by section name.
    public interface IModuleRootBackNode : IBackNode
    {
        void SetNodesData(Dictionary<string, IProjectData> datas);
        void CheckVersionOfNodes();
        Dictionary<string, IProjectData> GetAllNodes();
    }
}

namespace LANNOLOR.Amelia.Infrastructure.Interface
{
    public interface IRootBackNode : IBackNode
    {
        void AttachModuleRootNode(ProjectFileReaderEnum reader, ModuleRootNodeModelType modelType, IModuleRootBackNode node);
        IModuleRootBackNode GetModuleActiveRootBackNode(ProjectFileReaderEnum reader);
    }

    public class HookModuleEventArgs : System.EventArgs
    {
        public HookModuleEventArgs(IRootBackNode root) { RootBackNode = root; }
        public IRootBackNode RootBackNode { get; }
    }

    public class OpenOrNewProjectEventArgs : System.EventArgs
    {
        public OpenOrNewProjectEventArgs(IRootBackNode root) { RootBackNode = root; }
        public IRootBackNode RootBackNode { get; }
    }
}

namespace LANNOLOR.Amelia.SharedComponents.BackNode
{
    using LANNOLOR.Amelia.Infrastructure.Interface;

    public abstract class ListBackNodeBase<T> : IBackNode where T : class, IBackNode
    {
        protected ListBackNodeBase(IBackNode parentNode) { ParentNode = parentNode; }

        public IBackNode ParentNode { get; }
        public IList<T> Children { get; } = new List<T>();
        public string SectionName { get; set; }
        public IProjectData NodeProjectData { get; set; }
        public virtual IProjectData BackNodeProjectData { get { return NodeProjectData; } set { NodeProjectData = value; } }

        public IBackNode RootBackNode
        {
            get { IBackNode n = this; while (n.ParentNode != null) n = n.ParentNode; return n; }
        }

        // A root answers its SectionName; a sub-node "<parent's name>_<1-based index among the parent's children>"
        // (index count+1 while not yet added).
        public string NodeSectionName
        {
            get
            {
                if (ParentNode == null) return SectionName;
                int i = 0, n = ParentNode.GetSubNodeCount();
                while (i < n && ParentNode.GetSubNode(i) != this) i++;
                return ParentNode.NodeSectionName + "_" + (i + 1);
            }
        }

        public void AddSubNode(IBackNode node) { Children.Add((T)node); }
        public int GetSubNodeCount() { return Children.Count; }
        public IBackNode GetSubNode(int index) { return Children[index]; }
    }

    public abstract class BackNodeBase : ListBackNodeBase<IBackNode>
    {
        protected BackNodeBase(IBackNode parentNode) : base(parentNode) { }
    }

    // The project's root: holds the modules' root nodes (one per reader) as sub-nodes.
    public class ProjectRootBackNode : ListBackNodeBase<IBackNode>, IRootBackNode
    {
        readonly Dictionary<ProjectFileReaderEnum, IModuleRootBackNode> _modules = new Dictionary<ProjectFileReaderEnum, IModuleRootBackNode>();

        public ProjectRootBackNode() : base(null) { SectionName = "Project"; }

        public void AttachModuleRootNode(ProjectFileReaderEnum reader, ModuleRootNodeModelType modelType, IModuleRootBackNode node)
        {
            _modules[reader] = node;
        }

        public IModuleRootBackNode GetModuleActiveRootBackNode(ProjectFileReaderEnum reader)
        {
            IModuleRootBackNode n;
            return _modules.TryGetValue(reader, out n) ? n : null;
        }

        // Data of every attached module root: its own data under its section name plus its GetAllNodes().
        public Dictionary<string, IProjectData> CollectNodesData()
        {
            var all = new Dictionary<string, IProjectData>();
            foreach (var m in _modules.Values)
            {
                var own = m.BackNodeProjectData;
                foreach (var kv in m.GetAllNodes()) all[kv.Key] = kv.Value;
                if (own != null) all[m.NodeSectionName] = own;
            }
            return all;
        }

        // Gives saved data back to every attached module root: SetNodesData (a copy), then BackNodeProjectData
        // top-down by NodeSectionName (a node's setter creates its sub-nodes, which are then filled).
        public void RestoreNodesData(Dictionary<string, IProjectData> datas)
        {
            foreach (var m in _modules.Values)
            {
                m.SetNodesData(new Dictionary<string, IProjectData>(datas));
                m.CheckVersionOfNodes();
                Restore(m, datas);
            }
        }

        static void Restore(IBackNode node, Dictionary<string, IProjectData> datas)
        {
            IProjectData d;
            if (datas.TryGetValue(node.NodeSectionName, out d)) node.BackNodeProjectData = d;
            for (int i = 0; i < node.GetSubNodeCount(); i++)
            {
                var sub = node.GetSubNode(i);
                if (sub != null) Restore(sub, datas);
            }
        }
    }
}
