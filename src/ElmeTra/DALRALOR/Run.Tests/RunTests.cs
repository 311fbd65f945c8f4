/*
 * Tests for the Run program: menus and the toolbar are rebuilt from serialized configuration,
 * clicked items open project forms or run named commands, and items for forms outside the user's
 * purview are disabled. The helpers build menu trees whose nodes carry a RunConfigMenuItem in Tag,
 * and Build places them under a Root node. Parallel runs are turned off because the tests share
 * static state: WorkbenchSingleton, the handler and RunEngine singletons, Console.Error,
 * RecordCommand.LastOwner and the configuration files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ICSharpCode.Core;
using Xunit;
using Zenrolor.Core;
using Zenrolor.Gui.Common;
using Zenrolor.Gui.Run.Global;
using Zenrolor.Gui.Workbench;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RunTests
{
    /// <summary>
    /// Keeps the Owner the command was run with, so a test can check which object Service.Run
    /// passed as the sender. Service finds this class by its full name, RunTests.RecordCommand.
    /// </summary>
    public class RecordCommand : AbstractCommand
    {
        /// <summary>
        /// Static, so its value carries over between tests; only ActionItemRunsNamedCommand reads
        /// it.
        /// </summary>
        public static object LastOwner;
        public override void Run() { LastOwner = this.Owner; }
    }

    public class RunTests
    {
        private static readonly AppConfigHandler Handler = AppConfigHandler.Instance;

        /// <summary>
        /// Registers the new window as WorkbenchSingleton.Workbench, because RunEngine uses that
        /// instance as the MDI parent and stores opened forms in its ViewContentDic.
        /// </summary>
        private static Workbench NewWorkbench()
        {
            Workbench workbench = new Workbench();
            WorkbenchSingleton.Workbench = workbench;
            workbench.Show();
            return workbench;
        }

        private static RunConfigMenuItem Item(string id, CreateType createType = CreateType.None, string value = null)
        {
            // One value fills both FormFile and CommandValue, so the same helper serves Form items
            // and ActionCommand items. Text copies the ID unless a test changes it afterwards.
            return new RunConfigMenuItem { ID = id, Text = id, CreateType = createType, FormFile = value, CommandValue = value };
        }

        private static TreeNode Node(RunConfigMenuItem rcmi, params TreeNode[] children)
        {
            // Name is set to the ID so tests can look up children by key, as in
            // menuTree.Nodes["File"].
            TreeNode node = new RunConfigTreeNode { Name = rcmi.ID, Text = rcmi.Text, Tag = rcmi };
            node.Nodes.AddRange(children);
            return node;
        }

        //以菜单树重建工作台的顶部菜单
        private static void Build(Workbench workbench, params TreeNode[] items)
        {
            // The given items become children of a Root item, so they end up as the top-level menu
            // entries.
            TreeNode root = Node(Item("Root"), items);
            Handler.ReBuilderMenu(workbench.TopMenu, root, root);
        }

        private static string CaptureError(Action action)
        {
            // Console.Error is swapped for a StringWriter while the action runs and restored in
            // finally, even if the action throws. LoggingService.Error writes there, so the
            // returned text shows whether an error was logged.
            TextWriter error = Console.Error;
            StringWriter writer = new StringWriter();
            Console.SetError(writer);
            try { action(); }
            finally { Console.SetError(error); }
            return writer.ToString();
        }

        private static string[] Names(ToolStripItemCollection items)
        {
            // Keeps collection order, so assertions on the result check both which items exist and
            // their order.
            return items.Cast<ToolStripItem>().Select(i => i.Name).ToArray();
        }

        [Fact]
        public void StartAppliesMenuAndToolStripConfig()
        {
            TreeNode menuTree = new RunConfigTreeNode();
            // Starts from the workbench's default menu (File containing Exit), converted to tree
            // nodes, and then edits that copy.
            foreach (ToolStripItem item in new Workbench().TopMenu.Items)
            {
                menuTree.Nodes.Add(Handler.ConvertToolStripItemToTreeNode(item));
            }
            RunConfigMenuItem customer = Item("Customer", CreateType.Form, "Customer");
            customer.ShortCut = "Control|Shift|C";
            menuTree.Nodes.Insert(0, Node(customer));
            menuTree.Nodes["File"].Nodes.Add(Node(Item("FileSeparator")));
            (menuTree.Nodes["File"].Nodes["FileSeparator"].Tag as RunConfigMenuItem).Text = "-";
            RunConfigMenuItem topSeparator = Item("TopSeparator");
            topSeparator.Text = "-";
            menuTree.Nodes.Insert(1, Node(topSeparator));
            //Exit 仍在文件菜单中, Calc 排在它之后
            menuTree.Nodes.Add(Node(Item("Tools"), Node(Item("Exit")), Node(Item("Calc"))));
            // Writes the files that InitCustomerMenuAndToolStrip reads; finally deletes them so
            // later tests start without saved configuration.
            Handler.SerializeObject(menuTree, Handler.MenuConfig);
            Handler.SerializeObject(new List<RunConfigMenuItem> { customer, Item("Exit") }, Handler.ToolStripConfig);
            try
            {
                Workbench workbench = NewWorkbench();
                // A button missing from the toolbar configuration; the expected toolbar
                // ["Customer", "Exit"] shows that it is removed.
                workbench.ToolBar.Items.Add(new ToolStripButton { Name = "Plain" });
                Handler.InitCustomerMenuAndToolStrip(workbench.TopMenu, workbench.ToolBar);

                Assert.Equal(new[] { "Customer", "TopSeparator", "File", "Tools" }, Names(workbench.TopMenu.Items));
                Assert.IsType<ToolStripSeparator>(workbench.TopMenu.Items[1]);
                // Exit is listed under both File and Tools, but Tools is expected to keep only
                // Calc, because Exit stays in the File menu.
                Assert.Equal(new[] { "Calc" }, Names(((ToolStripMenuItem)workbench.TopMenu.Items["Tools"]).DropDownItems));
                ToolStripMenuItem file = (ToolStripMenuItem)workbench.TopMenu.Items["File"];
                Assert.Equal(new[] { "Exit", "FileSeparator" }, Names(file.DropDownItems));
                Assert.IsType<ToolStripSeparator>(file.DropDownItems[1]);
                // The "Control|Shift|C" string set above must become Keys.Control | Keys.Shift |
                // Keys.C.
                Assert.Equal(Keys.Control | Keys.Shift | Keys.C, ((ToolStripMenuItem)workbench.TopMenu.Items[0]).ShortcutKeys);
                Assert.Equal(new[] { "Customer", "Exit" }, Names(workbench.ToolBar.Items));
                Assert.NotNull(workbench.ToolBar.Items["Customer"].Image);
                // Exit keeps the workbench's own ToolBarCommand, while Customer is expected to get
                // an image.
                Assert.IsType<ToolBarCommand>(workbench.ToolBar.Items["Exit"]);
            }
            finally
            {
                File.Delete(Handler.MenuConfig);
                File.Delete(Handler.ToolStripConfig);
            }
        }

        [Fact]
        public void ToolButtonClicksItsTopMenuItem()
        {
            Workbench workbench = NewWorkbench();
            bool clicked = false;
            // The click handler sets a flag, so the assertion proves that the toolbar button
            // forwarded the click to the top menu item with the same name.
            workbench.TopMenu.Items.Add(new ToolStripMenuItem("Probe", null, delegate { clicked = true; }, "Probe"));
            Handler.ReBuilderToolStrip(workbench.ToolBar, workbench.TopMenu, new List<RunConfigMenuItem> { Item("Probe") });
            workbench.ToolBar.Items["Probe"].PerformClick();
            Assert.True(clicked);
        }

        [Fact]
        public void DeserializeDamagedFileGivesNullAndLogs()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "damaged");
            // Starting from a non-null object lets Assert.Null prove that DeserializeObject really
            // returned null instead of throwing.
            object result = new object();
            string error = CaptureError(() => result = Handler.DeserializeObject(file));
            Assert.Null(result);
            Assert.Contains("ERROR", error);
        }

        [Fact]
        public void FormItemOpensItsFormOrLogsMissingFile()
        {
            Workbench workbench = NewWorkbench();
            Build(workbench, Node(Item("Customer", CreateType.Form, "Customer")), Node(Item("Missing", CreateType.Form, "Missing")));

            // "Missing" has no project form file, so the click must log an error and open no MDI
            // child.
            string error = CaptureError(() => workbench.TopMenu.Items["Missing"].PerformClick());
            Assert.Contains("ERROR", error);
            Assert.Empty(workbench.MdiChildren);

            workbench.TopMenu.Items["Customer"].PerformClick();
            // The opened form is stored in ViewContentDic under the node name, and the assertions
            // expect a visible MDI child built from the project's Customer form file.
            Form form = workbench.ViewContentDic["Customer"];
            Assert.Same(workbench, form.MdiParent);
            Assert.True(form.Visible);
            Assert.Equal("保存", form.Controls["btnSave"].Text);
            Assert.Equal(5, form.Controls.Count);
        }

        [Fact]
        public void FormRunsInPanel()
        {
            Panel panel = new Panel();
            // This label must be gone after Run, because Simulation clears the panel before adding
            // the form.
            panel.Controls.Add(new Label());
            AppConfigHandler.SysConfigMenuCommand.Instance.Run("Order", panel);
            Form form = Assert.IsType<Form>(Assert.Single(panel.Controls.Cast<Control>()));
            Assert.False(form.TopLevel);
            Assert.Equal(DockStyle.Fill, form.Dock);
            Assert.NotNull(form.Controls["txtAmount"]);

            //命名空间声明不是控件属性
            string file = Path.GetTempFileName();
            // xmlns:xsi matches no Form property, so SetControl skips it and only Text is applied.
            File.WriteAllText(file, "<Form xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Text=\"样式\" />");
            // Adds a node straight to the shared RunEngine.Tree so that the name "Styled" resolves
            // to the temporary file; the node stays there for later tests.
            RunEngine.Instance.Tree.Nodes.Add("Styled", "Styled").Tag = file;
            AppConfigHandler.SysConfigMenuCommand.Instance.Run("Styled", panel);
            Assert.Equal("样式", panel.Controls[0].Text);
        }

        [Fact]
        public void AutoLoadItemOpensItsFormOnce()
        {
            Workbench workbench = NewWorkbench();
            RunConfigMenuItem customer = Item("Customer", CreateType.Form, "Customer");
            // Because of IsAutoLoad, building the menu opens the form right away without a click.
            customer.IsAutoLoad = true;
            Build(workbench, Node(customer));
            Form form = workbench.ViewContentDic["Customer"];
            Assert.True(form.Visible);
            Build(workbench, Node(customer));
            // Building again with the same item must not open a second MDI child.
            Assert.Same(form, Assert.Single(workbench.MdiChildren));
        }

        [Fact]
        public void ItemsOfFormsOutOfPurviewAreDisabled()
        {
            string schema = Path.Combine(Application.StartupPath, "SysConfig", "RunSchema.xml");
            string shipped = File.ReadAllText(schema);
            // Both forms are under purview control, but only Customer is granted to the current
            // system account; Order belongs to "other".
            File.WriteAllText(schema, "<RunSchema><Purview><UserName>" + Environment.UserName + "</UserName><FormName>Customer</FormName></Purview>"
                + "<Purview><UserName>other</UserName><FormName>Order</FormName></Purview></RunSchema>");
            try
            {
                // UserInfo caches its lists, so they must be reloaded after the schema file
                // changes.
                UserInfo.Instance.GetPurview();
                Workbench workbench = NewWorkbench();
                Build(workbench, Node(Item("Customer", CreateType.Form, "Customer")), Node(Item("Order", CreateType.Form, "Order")),
                    Node(Item("Act_Order_Print", CreateType.ActionCommand, "Print")));
                Assert.True(workbench.TopMenu.Items["Customer"].Enabled);
                Assert.False(workbench.TopMenu.Items["Order"].Enabled);
                // An action item named Act_Order_Print is expected to follow the purview of form
                // Order and be disabled.
                Assert.False(workbench.TopMenu.Items["Act_Order_Print"].Enabled);
            }
            finally
            {
                // Puts back the shipped schema and reloads it, so UserInfo matches the file again
                // for the other tests.
                File.WriteAllText(schema, shipped);
                UserInfo.Instance.GetPurview();
            }
        }

        [Fact]
        public void ActionItemRunsNamedCommand()
        {
            Workbench workbench = NewWorkbench();
            // The command value is a full type name; the second one matches no type, so clicking
            // it must log an error that contains the name.
            Build(workbench, Node(Item("Act_Record", CreateType.ActionCommand, typeof(RecordCommand).FullName)),
                Node(Item("Act_Unknown", CreateType.ActionCommand, "No.Such.Command")));
            ToolStripItem record = workbench.TopMenu.Items["Act_Record"];
            record.PerformClick();
            Assert.Same(record, RecordCommand.LastOwner);
            Assert.Contains("No.Such.Command", CaptureError(() => workbench.TopMenu.Items["Act_Unknown"].PerformClick()));
        }
    }
}
