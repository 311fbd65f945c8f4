/*
 * Configuration for one custom menu or toolbar item, kept in a menu node's Tag and serialized
 * together with the tree. RunConfigTreeNode is the node type used for these trees, so they can be
 * deserialized.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Zenrolor.Core;

namespace Zenrolor.Gui.Common
{
    /// <summary>
    /// 自定义菜单与工具栏项的配置
    /// </summary>
    [Serializable]
    public class RunConfigMenuItem
    {
        public string ID { get; set; }
        public string Text { get; set; }
        public Image Img { get; set; }
        /// <summary>
        /// Key names joined by '|', for example "Control|Shift|C".
        /// </summary>
        public string ShortCut { get; set; }
        public CreateType CreateType { get; set; }
        public string FormFile { get; set; }
        public FormShowType ShowType { get; set; }
        public string CommandValue { get; set; }
        public bool IsAutoLoad { get; set; }
        public bool IsSystem { get; set; }
    }

    /// <summary>
    /// 菜单树节点: 反序列化时经 TreeNode.Deserialize 读回子节点(Mono 的序列化构造函数读不回子节点)
    /// </summary>
    [Serializable]
    public class RunConfigTreeNode : TreeNode
    {
        public RunConfigTreeNode() { }

        protected RunConfigTreeNode(SerializationInfo info, StreamingContext context)
        {
            // TreeNode.Deserialize restores the node's own fields and its child nodes from the
            // serialization data.
            this.Deserialize(info, context);
        }
    }
}
