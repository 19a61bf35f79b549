/*
 * Keeps the root of the results-view back-node tree and moves it between two other forms: the TOC
 * tree shown on screen and a flat dictionary of saved project data keyed by section name. Setting
 * TocNode rebuilds the children from the TOC tree, recursing into folder and file nodes. Restoring
 * goes the other way. SetNodesData must supply the dictionary first; setting BackNodeProjectData
 * then creates one child per saved subnode through NewResultSubBackNode, which folder nodes also
 * call on this root for their own children. GetAllNodes refills the same dictionary by walking the
 * tree for saving.
 */
using System.Collections.Generic;
using LANNOLOR.Amelia.Infrastructure.Interface.Interface;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ProjectNodeData.ResultViewCommon;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;

namespace LANNOLOR.Amelia.ResultViewModule.ResultBackNode
{
    public class ResultRootNode : LANNOLOR.Amelia.ResultView.ResultBackNode.ResultViewListBackNodeBase<IResultBackNode>, IModuleRootBackNode
    {
        private TsTocBaseNode _tocNode;

        /// <summary>
        /// Shared between restore and save: SetNodesData replaces this reference, and GetAllNodes
        /// clears and refills whatever dictionary it currently holds, including one passed in by a
        /// caller.
        /// </summary>
        private Dictionary<string, IProjectData> _projectDatas = new Dictionary<string, IProjectData>();

        public ResultRootNode(IBackNode parentNode) : base(parentNode)
        {
            this.SectionName = "ResultsView";
        }
        public override TsTocBaseNode TocNode
        {
            get
            {
                return _tocNode;
            }
            set
            {
                _tocNode = value;
                // A null value only stores null; the existing children are kept and no rebuild
                // happens.
                if (value != null)
                {
                    // Cleared first so that rebuilding does not append a second copy of the tree.
                    Children.Clear();
                    _BuildResultViewBackNodeTree(this, value);
                }
            }
        }

        private void _BuildResultViewBackNodeTree(IBackNode parentBackNode, TsTocBaseNode parentTocNode)
        {
            if (parentBackNode == null || parentTocNode == null)
            {
                return;
            }

            for (int i = 0; i < parentTocNode.Childs.Count; i++)
            {
                var childTocNode = parentTocNode.Childs[i];
                if (childTocNode != null)
                {
                    IResultBackNode childBackNode = null;
                    // TOC children that are neither folders nor files get no back node, and their
                    // subtrees are skipped as well.
                    if (childTocNode is TsFolderNode)
                    {
                        childBackNode = new ResultView.ResultBackNode.ResultViewFolderBackNode(parentBackNode)
                                            {
                                                TocNode = childTocNode
                                            };
                    }
                    else if (childTocNode is TsFileNode)
                    {
                        childBackNode = new ResultView.ResultBackNode.ResultViewFileBackNode(parentBackNode)
                                            {
                                                TocNode = childTocNode
                                            };
                    }

                    if (childBackNode != null)
                    {
                        // The child is attached before recursing, so the tree is built depth-first
                        // in the TOC's own child order.
                        parentBackNode.AddSubNode(childBackNode);
                        _BuildResultViewBackNodeTree(childBackNode, childTocNode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty file or folder node chosen by the Type saved under sectionName. It
        /// returns null when the key is missing, when the data lacks either interface, or when Type
        /// is neither File nor Folder, and callers add that result to Children as is.
        /// </summary>
        public IResultBackNode NewResultSubBackNode(IBackNode parentNode, string sectionName)
        {
            IResultBackNode backNode = null;
            if (_projectDatas.ContainsKey(sectionName))
            {
                var hybirdProjectData = _projectDatas[sectionName] as IHybirdProjectData;
                var resultProjectData = _projectDatas[sectionName] as IProjectResultTsData;
                if (hybirdProjectData != null && resultProjectData != null)
                {
                    switch ((ResultViewNodeTypeEnum)hybirdProjectData.Type)
                    {
                        case ResultViewNodeTypeEnum.File:
                            backNode = new ResultView.ResultBackNode.ResultViewFileBackNode(parentNode);
                            break;
                        case ResultViewNodeTypeEnum.Folder:
                            backNode = new ResultView.ResultBackNode.ResultViewFolderBackNode(parentNode);
                            break;
                    }

                }
            }
            return backNode;
        }

        public override IProjectData BackNodeProjectData
        {
            get
            {
                return base.BackNodeProjectData;
            }
            set
            {
                base.BackNodeProjectData = value;
                // The base setter stores value and, for result data, calls NewTocNode, whose
                // TocNode setter above clears Children; the loop below therefore adds children to
                // an emptied list.
                ProjectResultRootData rootProjectData = NodeProjectData as ProjectResultRootData;
                if(rootProjectData != null && rootProjectData.SubnodeCount>0)
                {
                    for (int i = 0; i < rootProjectData.SubnodeCount; i++)
                    {
                        // Child keys are the section name plus a 1-based index: with
                        // NodeSectionName "R" and SubnodeCount 2, the keys are "R_1" and "R_2".
                        var keyStr = string.Format("{0}_{1}", NodeSectionName, i+1);
                        Children.Add(NewResultSubBackNode(this, keyStr));
                    }
                }
            }
        }

        public void SetNodesData(Dictionary<string, IProjectData> datas)
        {
            _projectDatas = datas;
        }

        public void CheckVersionOfNodes()
        {
            
        }

        public Dictionary<string, IProjectData> GetAllNodes()
        {
            // Cleared before walking so entries from an earlier restore or save do not remain.
            _projectDatas.Clear();
            _CollectNodesData(this);
            return _projectDatas;
        }

        /// <summary>
        /// Walks depth-first, adding each descendant's data under its NodeSectionName; the root's
        /// own data is not added.
        /// </summary>
        private void _CollectNodesData(IResultBackNode backNode)
        {
            if (backNode == null)
            {
                return;
            }

            for (int i = 0; i < backNode.GetSubNodeCount(); i++)
            {
                var subNode = backNode.GetSubNode(i) as IResultBackNode;
                // A section name already present is skipped together with its whole subtree, so
                // the first node met with a given name wins.
                if (subNode != null && !_projectDatas.ContainsKey(subNode.NodeSectionName))
                {
                    // Nodes with null data are left out, but their children are still walked.
                    if (subNode.BackNodeProjectData != null)
                    {
                        _projectDatas.Add(subNode.NodeSectionName, subNode.BackNodeProjectData);
                    }
                    _CollectNodesData(subNode);
                }
            }
        }


        public override ResultViewNodeTypeEnum NodeType { get { return ResultViewNodeTypeEnum.TocRoot; } }
        protected override void InitDefaultProjectData()
        {
            NodeProjectData = new ProjectResultRootData();
        }

        protected override void NewTocNode()
        {
            TocNode = new TsTocRootNode();
        }
    }
}
