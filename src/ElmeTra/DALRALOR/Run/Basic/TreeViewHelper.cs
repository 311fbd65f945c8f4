/*
 * Searches every level of a TreeView for nodes whose Name key matches, and returns the first match
 * or null; TreeNodeCollection.Find compares keys without regard to case.
 */
using System.Windows.Forms;

namespace Zenrolor.Basic
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// 在整棵树中查找第一个名称相符的节点, 没有时返回 null
        /// </summary>
        public static TreeNode GetFirstNodeByNodeName(TreeView tree, string nodeName)
        {
            TreeNode[] nodes = tree.Nodes.Find(nodeName, true);
            return nodes.Length > 0 ? nodes[0] : null;
        }
    }
}
