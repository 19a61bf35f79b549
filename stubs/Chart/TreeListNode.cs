// Stand-in for the DevExpress tree-list node: here a view of one node of the plot legend (a WinForms TreeNode).
using System.Windows.Forms;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        readonly TreeNode _node;

        public TreeListNode(TreeNode node) { _node = node; }

        public object Tag => _node.Tag;

        public TreeListNode FirstNode => _node.FirstNode == null ? null : new TreeListNode(_node.FirstNode);

        // The legend has one column (index 0 or name "Name"): the node's text.
        public object this[object column] => Equals(column, 0) || Equals(column, "Name") ? _node.Text : null;
    }
}
