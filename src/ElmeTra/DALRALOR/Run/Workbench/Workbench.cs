/*
 * Main MDI window that holds the top menu, the toolbar and the open project forms keyed by form
 * name. The constructor adds the system File menu with Exit, plus an Exit button, and both close
 * the window. WorkbenchSingleton holds the instance that RunEngine and the menu handler work
 * against.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ICSharpCode.Core;

namespace Zenrolor.Gui.Workbench
{
    /// <summary>
    /// 主窗口(工作台)
    /// </summary>
    public class Workbench : Form
    {
        private MenuStrip _topMenu = new MenuStrip();
        private ToolStrip _toolBar = new ToolStrip();
        private Dictionary<string, Form> _viewContentDic = new Dictionary<string, Form>();

        public MenuStrip TopMenu
        {
            get { return _topMenu; }
        }

        public ToolStrip ToolBar
        {
            get { return _toolBar; }
        }

        /// <summary>
        /// 工作台中打开的窗体, 以窗体文件为键
        /// </summary>
        public Dictionary<string, Form> ViewContentDic
        {
            get { return _viewContentDic; }
        }

        public Workbench()
        {
            this.Text = "Run";
            this.IsMdiContainer = true;
            //系统菜单与工具栏
            MenuCommand file = new MenuCommand("File", "文件(&F)");
            MenuCommand exit = new MenuCommand("Exit", "退出(&X)");
            exit.Click += delegate { this.Close(); };
            file.DropDownItems.Add(exit);
            this._topMenu.Items.Add(file);
            ToolBarCommand exitButton = new ToolBarCommand("Exit", "退出");
            exitButton.Click += delegate { this.Close(); };
            this._toolBar.Items.Add(exitButton);
            // Both strips dock to the top, and the control added last is docked outermost, so this
            // order puts the menu above the toolbar.
            this.Controls.Add(this._toolBar);
            this.Controls.Add(this._topMenu);
            // Lets menus of MDI child forms merge into this menu strip.
            this.MainMenuStrip = this._topMenu;
        }
    }

    public static class WorkbenchSingleton
    {
        /// <summary>
        /// 主窗口
        /// </summary>
        public static Workbench Workbench { get; set; }
    }
}
