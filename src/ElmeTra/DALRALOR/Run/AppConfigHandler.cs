/*
 * Reads configuration paths from application settings and restores a user-customized main menu and
 * tool strip from binary files saved under the startup folder. InitCustomerMenuAndToolStrip
 * deserializes a TreeNode menu layout and a list of RunConfigMenuItem tool buttons. It then hands
 * them to ReBuilderMenu and ReBuilderToolStrip, which move existing items, create missing ones and
 * wire their clicks. Items are matched across tree, menu and tool strip by one ID:
 * IStatusUpdate.ID when the item implements it, otherwise its Name. ConvertToolStripItemToTreeNode
 * goes the other way, turning live menu items into the tree shape ReBuilderMenu reads. The menu
 * must be rebuilt before the tool strip, because tool buttons copy Enabled from menu items with
 * the same ID and forward their clicks to them.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Zenrolor.Basic;
using ICSharpCode.Core;
using Zenrolor.Gui.Common;
using Zenrolor.Gui.Workbench;
using Zenrolor.ActionService;
using Zenrolor.Core;

namespace Zenrolor.Gui.Run.Global
{
    /// <summary>
    /// Lazy singleton reached only through Instance, so every caller shares one set of paths read
    /// once on first access.
    /// </summary>
    public class AppConfigHandler
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the rest of the process.
        /// </summary>
        private static AppConfigHandler instance = null;
        #region 变量
        /// <summary>
        /// The first three values are copied from AppSettings as they are, so a missing key leaves
        /// null here rather than string.Empty.
        /// </summary>
        private string _zenrolorPlugInPath = string.Empty;
        private string _mcProjectPath = string.Empty;
        private string _sysConfigPath = string.Empty;
        private string _menuConfig = string.Empty;
        private string _toolStripConfig = string.Empty;
        /// <summary>
        /// 默认扩展类库路径
        /// </summary>
        public string ZenrolorPlugInPath
        {
            get { return _zenrolorPlugInPath; }
        }
        /// <summary>
        /// 默认工程路径
        /// </summary>
        public string MCProjectPath
        {
            get { return _mcProjectPath; }
        }
        /// <summary>
        /// 系统配置路径
        /// </summary>
        public string SysConfigPath
        {
            get { return _sysConfigPath; }
        }
        /// <summary>
        /// 自定义菜单配置文件路径
        /// </summary>
        public string MenuConfig
        {
            get { return _menuConfig; }
        }
        /// <summary>
        /// 自定义工具栏配置文件路径
        /// </summary>
        public string ToolStripConfig
        {
            get { return _toolStripConfig; }
        }

        #endregion
        #region 构造函数
        /// <summary>
        /// 私有化构造函数
        /// 外部通过Instance属性访问类
        /// </summary>
        private AppConfigHandler()
        {
            this._zenrolorPlugInPath = System.Configuration.ConfigurationManager.AppSettings["ZenrolorPlugInPath"];
            this._mcProjectPath = System.Configuration.ConfigurationManager.AppSettings["MCProjectPath"];
            this._sysConfigPath = System.Configuration.ConfigurationManager.AppSettings["SysConfigPath"];
            // Path.Combine returns the later part alone when it is rooted, so an absolute
            // SysConfigPath ignores the startup folder; a relative "Config" gives
            // <startup>\Config\MenuConfig.dat.
            this._menuConfig = Path.Combine(Application.StartupPath, this._sysConfigPath, "MenuConfig.dat");
            this._toolStripConfig = Path.Combine(Application.StartupPath, this._sysConfigPath, "ToolStripConfig.dat");
        }
        #endregion
        #region Instance
        /// <summary>
        /// 外部通过此属性访问类
        /// </summary>
        public static AppConfigHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppConfigHandler();
                }
                return instance;
            }
        }
        #endregion
        #region 序列化与反序列化
        /// <summary>
        /// 序列化对象
        /// </summary>
        /// <param name="obj">序列对象</param>
        /// <param name="file">序列化目标文件</param>
        public void SerializeObject(Object obj, string file)
        {
            // FileMode.Create truncates an existing file, so each save replaces the previous
            // content entirely; exceptions here are not caught and reach the caller.
            FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(fs, obj);
            fs.Flush();
            fs.Close();
        }

        /// <summary>
        /// 反序列化对象
        /// </summary>
        /// <param name="file">序列化对象文件</param>
        /// <returns></returns>
        public Object DeserializeObject(string file)
        {
            try
            {
                FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The result is untyped; callers cast it with as, so a file holding another type
                // also ends up as null for them.
                Object obj = bf.Deserialize(fs);
                fs.Flush();
                fs.Close();
                return obj;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing or unreadable file, is logged and turned into
                // null, which InitCustomerMenuAndToolStrip treats as no saved configuration.
                LoggingService.Error(ex.Message + "\r\n" + ex.StackTrace);
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Makes the first toolButtons.Count positions of the strip follow toolButtons in order.
        /// Items that neither implement IStatusUpdate nor appear in the list are removed; unlisted
        /// IStatusUpdate items stay and end up after the configured ones. Example: [S
        /// (IStatusUpdate, ID save), B named x, C named y] with list [y, save, a "-" entry] becomes
        /// [C, S, new separator].
        /// </summary>
        public void ReBuilderToolStrip(ToolStrip toolStrip, MenuStrip topMenu, List<RunConfigMenuItem> toolButtons)
        {
            List<ToolStripItem> toDelList = new List<ToolStripItem>();
            foreach (ToolStripItem mi in toolStrip.Items)
            {
                //保留公共工具栏
                if (mi as IStatusUpdate != null) continue;
                bool isRetainMenu = false;
                foreach (RunConfigMenuItem rcmi in toolButtons)
                {
                    if (mi.Name == rcmi.ID)
                    {
                        isRetainMenu = true;
                        break;
                    }
                }
                if (!isRetainMenu)
                {
                    toDelList.Add(mi);
                }
            }
            // Removal runs in a second loop because the Items collection cannot be changed while
            // it is being enumerated.
            foreach (ToolStripItem mi in toDelList)
            {
                toolStrip.Items.Remove(mi);
            }
            
            // index is the slot for the current entry; every entry, found or created, is placed
            // there, so the leading positions follow the list order.
            int index = 0;
            foreach (RunConfigMenuItem rcmi in toolButtons)
            {
                bool isExist = false;
                ToolStripItem item = null;
                foreach (ToolStripItem mi in toolStrip.Items)
                {
                    // Existing items are found by IStatusUpdate.ID when they implement it and by
                    // Name otherwise.
                    if (mi as IStatusUpdate != null)
                    {
                        if ((mi as IStatusUpdate).ID == rcmi.ID)
                        {
                            item = mi;
                            isExist = true;
                            break;
                        }
                    }
                    else
                    {
                        if (mi.Name == rcmi.ID)
                        {
                            item = mi;
                            isExist = true;
                            break;
                        }
                    }
                }
                if (isExist)
                {
                    // Remove followed by Insert moves the existing item to slot index.
                    toolStrip.Items.Remove(item);
                    toolStrip.Items.Insert(index, item);
                }
                else
                {
                    // An entry whose Text is exactly "-" becomes a separator, the same marker
                    // ConvertToolStripItemToTreeNode writes for separators.
                    if (rcmi.Text == "-")
                    {
                        item = new ToolStripSeparator();
                    }
                    else
                    {
                        item = new ToolStripButton();
                        item.Name = rcmi.ID;
                        item.ToolTipText = rcmi.Text;
                        // Entries without an image get the default 16x16 icon resource.
                        item.Image = rcmi.Img == null ? ResourceService.GetImageResource("Icons_16X16_Default") as System.Drawing.Image : rcmi.Img;
                        // The button has no command of its own: on click it looks up the top-menu
                        // item with its Name, which equals rcmi.ID, and performs that item's
                        // click, doing nothing if the menu has no such item.
                        item.Click += delegate(object sender, EventArgs e)
                        {
                            ToolStripItem i = FindItemFromTopMenu((sender as ToolStripItem).Name, topMenu);
                            if (i != null) { i.PerformClick(); }
                        };
                    }
                    // Name is set for separators too, so a later rebuild finds and keeps them by
                    // ID.
                    item.Name = rcmi.ID;
                    toolStrip.Items.Insert(index, item);
                }
                //使用顶部菜单的enabled值;
                ToolStripItem matchItem = this.FindItemFromTopMenu(item.Name, topMenu);
                if (matchItem != null)
                {
                    item.Enabled = matchItem.Enabled;
                }
                index++;
            }
        }

        /// <summary>
        /// Walks the saved tree and makes the top menu follow it. Each child node's Tag is a
        /// RunConfigMenuItem whose ID is looked up in the menu: an existing item is moved to the
        /// node's sibling index under its current owner, and a missing one is created under the
        /// parent node's menu item, or at top level. Form and ActionCommand items are then enabled
        /// or disabled from the two permission lists.
        /// </summary>
        public void ReBuilderMenu(MenuStrip topMenu, TreeNode node, TreeNode root, List<string> allFormPurview, List<string> purviewList)
        {
            foreach (TreeNode childNode in node.Nodes)
            {
                // The node's position among its siblings is the target slot in the menu.
                int index = childNode.Index;
                RunConfigMenuItem rcmi = childNode.Tag as RunConfigMenuItem;
                ToolStripItem item = null;
                ToolStripItem matchItem = this.FindItemFromTopMenu(rcmi.ID, topMenu);
                if (matchItem != null)
                {
                    // An existing item stays under the owner it has now, even if the tree places
                    // it under another parent; only its position changes.
                    if (matchItem.OwnerItem != null)
                    {
                        ToolStripMenuItem owner = matchItem.OwnerItem as ToolStripMenuItem;
                        owner.DropDownItems.Remove(matchItem);
                        // After the Remove, an index equal to Count still inserts at the end; only
                        // a larger one falls back to Add, e.g. 3 remaining items and index 5
                        // appends.
                        if (index > owner.DropDownItems.Count)
                        {
                            owner.DropDownItems.Add(matchItem);
                        }
                        else
                        {
                            owner.DropDownItems.Insert(index, matchItem);
                        }
                    } 
                    else
                    {
                        topMenu.Items.Remove(matchItem);
                        if (index > topMenu.Items.Count)
                        {
                            topMenu.Items.Add(matchItem);
                        }
                        else
                        {
                            topMenu.Items.Insert(index, matchItem);
                        }
                    }
                }
                else
                {
                    // A new separator goes into item and leaves matchItem null, while a new menu
                    // item goes into matchItem; below, item != null therefore means a new
                    // separator.
                    if (rcmi.Text == "-")
                    {
                        item = new ToolStripSeparator();
                        item.Name = rcmi.ID;
                    }
                    else
                    {
                        matchItem = new ToolStripMenuItem();
                        matchItem.Name = rcmi.ID;
                        matchItem.Text = rcmi.Text;
                        matchItem.Image = rcmi.Img;
                        //如果含有快捷键
                        if (!String.IsNullOrEmpty(rcmi.ShortCut))
                        {
                            System.Windows.Forms.Keys keyCode = MenuCommand.ParseShortcut(rcmi.ShortCut);
                            (matchItem as ToolStripMenuItem).ShortcutKeys = keyCode;
                        }
                        if (rcmi.CreateType == CreateType.Form && !string.IsNullOrEmpty(rcmi.FormFile))
                        {
                            // The handler captures rcmi, so each item opens the form file stored
                            // in its own entry.
                            matchItem.Click += delegate(object sender, EventArgs e)
                            {
                                AppConfigHandler.SysConfigMenuCommand.Instance.Run(rcmi.FormFile, rcmi.ShowType);
                            };
                        }
                        else if (rcmi.CreateType == CreateType.ActionCommand)
                        {
                            matchItem.Click += delegate(object sender, EventArgs e)
                            {
                                // Passes the clicked item as sender together with the entry's
                                // stored command value.
                                Zenrolor.ActionService.Service.Instance.Run(sender, rcmi.CommandValue);
                            };
                        }
                    }
                    if (childNode.Parent != root)
                    {
                        TreeNode parent = childNode.Parent;
                        RunConfigMenuItem parentRCMI = parent.Tag as RunConfigMenuItem;
                        // A parent that is found but is not a ToolStripMenuItem is handled as not
                        // found, and the new item goes to the top level.
                        ToolStripMenuItem parentMenu = FindItemFromTopMenu(parentRCMI.ID, topMenu) as ToolStripMenuItem;
                        if (parentMenu != null)
                        {
                            if (item == null)
                            {
                                // Menu items are clamped to the drop-down's Count, while new
                                // separators are appended at the end.
                                parentMenu.DropDownItems.Insert(Math.Min(index, parentMenu.DropDownItems.Count), matchItem);
                            }
                            else
                            {
                                parentMenu.DropDownItems.Add(item);
                            }
                        }
                        else
                        {
                            if (item == null)
                            {
                                topMenu.Items.Insert(index, matchItem);
                            }
                            else
                            {
                                topMenu.Items.Insert(index, item);
                            }
                        }
                    }
                    else
                    {
                        if (item == null)
                        {
                            topMenu.Items.Insert(index, matchItem);
                        }
                        else
                        {
                            topMenu.Items.Insert(index, item);
                        }
                    }
                }
                if (rcmi.CreateType == CreateType.Form)
                {
                    // An item is disabled only when its ID is a permission-controlled form (listed
                    // in allFormPurview) that purviewList lacks; IDs absent from allFormPurview
                    // are enabled.
                    if (allFormPurview.Contains(rcmi.ID) && !purviewList.Contains(rcmi.ID))
                    {
                        matchItem.Enabled = false;
                    }
                    else
                    {
                        if (matchItem != null)
                        {
                            matchItem.Enabled = true;
                            // Auto-load opens the form unless a view keyed by its FormFile is
                            // already open and visible; this runs on every rebuild, so a hidden or
                            // closed auto-load form is shown again.
                            if (rcmi.IsAutoLoad)
                            {
                                if (!WorkbenchSingleton.Workbench.ViewContentDic.ContainsKey(rcmi.FormFile))
                                    AppConfigHandler.SysConfigMenuCommand.Instance.Run(rcmi.FormFile, rcmi.ShowType);
                                else
                                {
                                    if (!WorkbenchSingleton.Workbench.ViewContentDic[rcmi.FormFile].Visible)
                                        AppConfigHandler.SysConfigMenuCommand.Instance.Run(rcmi.FormFile, rcmi.ShowType);
                                }
                            }
                        }
                    }
                }
                else if (rcmi.CreateType == CreateType.ActionCommand)
                {
                    // Action IDs carry the form name as their second underscore-separated part,
                    // e.g. "Act_Order_Save" is checked against permission "Order".
                    string formName = rcmi.ID.Split('_')[1];
                    if (allFormPurview.Contains(formName) && !purviewList.Contains(formName))
                    {
                        matchItem.Enabled = false;
                    }
                    else
                    {
                        if (matchItem != null)
                        {
                            matchItem.Enabled = true;
                        }
                    }
                }
                // Recursing only after the current item is placed lets its children find it as
                // their parent.
                ReBuilderMenu(topMenu, childNode, root, allFormPurview, purviewList);
            }
        }

        /// <summary>
        /// Uses the current user's permission lists from UserInfo.Instance.
        /// </summary>
        public void ReBuilderMenu(MenuStrip topMenu, TreeNode node, TreeNode root)
        {
            ReBuilderMenu(topMenu, node, root, UserInfo.Instance.AllFormPurview, UserInfo.Instance.PurviewList);
        }
        //通过ID在顶部菜单查找菜单
        public ToolStripItem FindItemFromTopMenu(string id, MenuStrip topMenu)
        {
            // Depth-first search in menu order: each item is tested before its drop-down, and the
            // first match is returned; null when nothing matches.
            ToolStripItem item = null;
            foreach (ToolStripItem mi in topMenu.Items)
            {
                if (IsMatchById(mi, id))
                {
                    return mi;
                }
                item = FindItemById(mi, id);
                if (item != null)
                {
                    break;
                }
            }
            return item;
        }
        private ToolStripItem FindItemById(ToolStripItem parentMenu, string id)
        {
            ToolStripItem item = null;
            // Only a ToolStripMenuItem has drop-down items to search; any other item ends the
            // branch with null.
            ToolStripMenuItem menu = parentMenu as ToolStripMenuItem;
            if (menu != null)
            {
                foreach (ToolStripItem mi in menu.DropDownItems)
                {
                    if (IsMatchById(mi, id))
                    {
                        return mi;
                    }
                    item = FindItemById(mi, id);
                    if (item != null)
                    {
                        break;
                    }
                }
            }
            return item;
        }
        /// <summary>
        /// An item matches when either its IStatusUpdate.ID or its Name equals id, so both keys
        /// work for items that implement IStatusUpdate.
        /// </summary>
        public bool IsMatchById(ToolStripItem menuItem, string id)
        {
            IStatusUpdate mStatus = menuItem as IStatusUpdate;
            if (mStatus != null)
            {
                if (mStatus.ID == id)
                {
                    return true;
                }
            }
            if (menuItem.Name == id)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the RunConfigTreeNode subtree that ReBuilderMenu later reads: Tag holds a
        /// RunConfigMenuItem flagged IsSystem, and the node Name holds the ID the rebuild matches
        /// by.
        /// </summary>
        public TreeNode ConvertToolStripItemToTreeNode(ToolStripItem menuItem)
        {
            RunConfigMenuItem rcmi = new RunConfigMenuItem();
            TreeNode treeNode = new RunConfigTreeNode();
            IStatusUpdate mStatus = menuItem as IStatusUpdate;
            if (mStatus != null)
            {
                treeNode.Name = mStatus.ID;
            }
            else
            {
                if (String.IsNullOrEmpty(menuItem.Name))
                {
                    // An unnamed item gets a new GUID, which is also written back onto the item,
                    // so the saved tree and the live menu share an ID that FindItemFromTopMenu can
                    // find.
                    treeNode.Name = Guid.NewGuid().ToString();
                    menuItem.Name = treeNode.Name;
                }
                else
                {
                    treeNode.Name = menuItem.Name;
                }
            }
            treeNode.Text = menuItem.Text;
            rcmi.ID = treeNode.Name;
            if (menuItem is ToolStripMenuItem)
            {
                rcmi.Text = menuItem.Text;
            }
            else if (menuItem is ToolStripButton)
            {
                // For a button the tool tip text becomes the entry's text; other item kinds, apart
                // from separators below, leave rcmi.Text unset.
                rcmi.Text = menuItem.ToolTipText;
            }
            rcmi.IsSystem = true;

            treeNode.Tag = rcmi;

            if (menuItem is ToolStripMenuItem)
            {
                foreach (ToolStripItem mi in (menuItem as ToolStripMenuItem).DropDownItems)
                {
                    treeNode.Nodes.Add(ConvertToolStripItemToTreeNode(mi));
                }
            }
            else if (menuItem is ToolStripSeparator)
            {
                // Separators are stored with text "-", the marker both rebuild methods turn back
                // into a ToolStripSeparator.
                rcmi.Text = "-";
                treeNode.Text = "-";
            }
            return treeNode;
        }
        public void InitCustomerMenuAndToolStrip(MenuStrip topMenu, ToolStrip toolStrip)
        {
            // A missing file means no customization, and the menu keeps the layout it already has.
            if (File.Exists(this._menuConfig))
            {
                TreeNode menuTree = this.DeserializeObject(this._menuConfig) as TreeNode;
                if (menuTree != null && topMenu != null)
                {
                    // The tree is passed as both node and root, so its direct children are placed
                    // in topMenu.Items.
                    Instance.ReBuilderMenu(topMenu, menuTree, menuTree);
                }
            }
            // The tool strip is rebuilt after the menu so its buttons copy Enabled from, and click
            // through to, the rebuilt menu items; an empty list leaves the strip unchanged.
            if (File.Exists(this._toolStripConfig))
            {
                List<RunConfigMenuItem> toolButtons = this.DeserializeObject(this._toolStripConfig) as List<RunConfigMenuItem>;
                if (toolButtons != null && toolButtons.Count > 0)
                {
                    Instance.ReBuilderToolStrip(toolStrip, topMenu, toolButtons);
                }
            }
            // Permissions are loaded after the rebuild, so the menu pass above used whatever lists
            // UserInfo.Instance held when this method started.
            if (RunSchema.Instance.Exists())
            {
                //加载权限
                UserInfo.Instance.GetPurview();
            }
        }
        /// <summary>
        /// Nested singleton command that opens a form by file name through RunEngine; the click and
        /// auto-load handlers built in ReBuilderMenu call it.
        /// </summary>
        public class SysConfigMenuCommand : AbstractCommand
        {
            private static SysConfigMenuCommand instance = null;
            private SysConfigMenuCommand() { }
            public static SysConfigMenuCommand Instance
            {
                get
                {
                    if (instance == null)
                    {
                        instance = new SysConfigMenuCommand();
                    }
                    return instance;
                }
            }
            /// <summary>
            /// The parameterless command override only writes a debug log entry.
            /// </summary>
            public override void Run()
            {
                LoggingService.Debug("自定义菜单处理程序...测试");
            }
            public void Run(string formFile, FormShowType showType)
            {
                // Takes the first node in RunEngine.Instance.Tree whose name equals formFile and
                // simulates it with the given show type.
                TreeNode item = TreeViewHelper.GetFirstNodeByNodeName(RunEngine.Instance.Tree, formFile);
                RunEngine.Instance.Simulation(item, showType);
            }
            public void Run(string formFile, System.Windows.Forms.Panel panelControl)
            {
                TreeNode item = TreeViewHelper.GetFirstNodeByNodeName(RunEngine.Instance.Tree, formFile);
                // Same lookup, but the form is simulated inside the given panel.
                RunEngine.Instance.Simulation(item, panelControl);
            }
        }
    }
}
