/*
 * Shared base for result nodes that hold children, matching ResultViewBackNodeBase but built on
 * ListBackNodeBase. Its getter lazily creates default data and, only while a TOC node is attached,
 * copies the TOC fields plus the child count, list flag and node type into it. Its setter stores
 * the data and rebuilds the TOC node through NewTocNode.
 */
using LANNOLOR.Amelia.Infrastructure.Interface.Interface;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ProjectNodeData.ResultViewCommon;
using LANNOLOR.Amelia.ResultViewModule.ResultBackNode;
using LANNOLOR.Amelia.SharedComponents.BackNode;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;

namespace LANNOLOR.Amelia.ResultView.ResultBackNode
{
    public abstract class ResultViewListBackNodeBase<T> : ListBackNodeBase<T>, IResultBackNode where T : class, IResultBackNode
    {
        public virtual TsTocBaseNode TocNode { get; set; }
        protected abstract void InitDefaultProjectData();
        protected abstract void NewTocNode();

        public ResultViewListBackNodeBase(IBackNode backNode)
            : base(backNode)
        {
        }

        public virtual ResultViewNodeTypeEnum NodeType
        {
            // Subclasses override this; ResultRootNode returns TocRoot and
            // ResultViewFolderBackNode returns Folder.
            get { return ResultViewNodeTypeEnum.None; }
        }

        public override IProjectData BackNodeProjectData
        {
            get
            {
                if (NodeProjectData == null)
                {
                    InitDefaultProjectData();
                }

                var projectData = NodeProjectData as IHybirdProjectData;
                var resultProjectData = NodeProjectData as IProjectResultTsData;

                // Unlike the non-list base, SubnodeCount, IsList and Type are written only when a
                // TOC node exists.
                if (TocNode != null)
                {
                    resultProjectData.Id = TocNode.Id;
                    resultProjectData.Title = TocNode.Title;
                    resultProjectData.Name = TocNode.Name;
                    resultProjectData.Valid = TocNode.Valid;

                    projectData.SubnodeCount = Children.Count;
                    projectData.IsList = true;
                    projectData.Type = (int) NodeType;

                }
                return resultProjectData;
            }
            set
            {
                // Stored first because NewTocNode implementations read NodeProjectData.
                NodeProjectData = value;

                var resultProjectData = NodeProjectData as IProjectResultTsData;

                if (resultProjectData != null)
                {
                    NewTocNode();

                    TocNode.Id = resultProjectData.Id;
                    TocNode.Title = resultProjectData.Title;
                    TocNode.Name = resultProjectData.Name;
                    TocNode.Valid = resultProjectData.Valid;
                }
            }
        }
    }
}
