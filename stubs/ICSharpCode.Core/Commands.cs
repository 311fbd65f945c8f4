// 替身(stand-in): SharpDevelop 的 ICSharpCode.Core 中 Run 用到的命令与菜单类型, 只含被调用的成员
using System;
using System.Windows.Forms;

namespace ICSharpCode.Core
{
    public abstract class AbstractCommand
    {
        public object Owner { get; set; }

        public abstract void Run();
    }

    /// <summary>
    /// 工作台的系统(公共)菜单与工具栏项
    /// </summary>
    public interface IStatusUpdate
    {
        /// <summary>
        /// This stub declares only ID; SharpDevelop's IStatusUpdate declares UpdateText and
        /// UpdateStatus instead.
        /// </summary>
        string ID { get; }
    }

    public class MenuCommand : ToolStripMenuItem, IStatusUpdate
    {
        public MenuCommand(string id, string text) : base(text)
        {
            this.Name = id;
        }

        public string ID
        {
            get { return this.Name; }
        }

        /// <summary>
        /// 解析快捷键, 如 Control|Shift|S
        /// </summary>
        public static Keys ParseShortcut(string shortcut)
        {
            Keys keys = Keys.None;
            foreach (string key in shortcut.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                keys |= (Keys)Enum.Parse(typeof(Keys), key.Trim());
            }
            return keys;
        }
    }

    public class ToolBarCommand : ToolStripButton, IStatusUpdate
    {
        public ToolBarCommand(string id, string text) : base(text)
        {
            this.Name = id;
        }

        public string ID
        {
            get { return this.Name; }
        }
    }
}
