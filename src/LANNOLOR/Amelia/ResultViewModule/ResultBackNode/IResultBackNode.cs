/*
 * Extends IBackNode with a settable link to a table-of-contents tree node and a read-only node
 * type for the result view.
 */
using LANNOLOR.Amelia.ProjectNodeData.ResultViewCommon;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using LANNOLOR.Amelia.Infrastructure.Interface.Interface;

namespace LANNOLOR.Amelia.ResultViewModule.ResultBackNode
{
    public interface IResultBackNode : IBackNode
    {
        TsTocBaseNode TocNode { get; set; }
        ResultViewNodeTypeEnum NodeType { get; }
    }
}
