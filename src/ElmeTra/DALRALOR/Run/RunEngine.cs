/*
 * Opens project forms that are described in XML files. Tree maps each form name to its file under
 * the project path. CreateForm loads the file, and SetControl turns attributes into property
 * values and child elements into WinForms child controls, recursively. Simulation then shows the
 * form as an MDI child of WorkbenchSingleton.Workbench, as a modal dialog, or filled into a panel.
 * The first two modes need the singleton to be set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.Core;
using Zenrolor.Core;
using Zenrolor.Gui.Workbench;

namespace Zenrolor.Gui.Run.Global
{
    /// <summary>
    /// 运行引擎: 打开工程中的窗体
    /// </summary>
    public class RunEngine
    {
        private static RunEngine instance = null;
        private TreeView _tree = null;
        private RunEngine() { }
        public static RunEngine Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RunEngine();
                }
                return instance;
            }
        }
        /// <summary>
        /// 工程窗体树: 节点名称为窗体文件名(无扩展名), Tag 为文件路径
        /// </summary>
        public TreeView Tree
        {
            // The tree is built once, on first access; XML files added later are not seen. For
            // example, Forms/Sales/Order.xml becomes a node with key and text "Order" and the full
            // path in Tag. Files with the same name in different folders give several nodes with
            // one key.
            get
            {
                if (_tree == null)
                {
                    _tree = new TreeView();
                    string path = Path.Combine(Application.StartupPath, AppConfigHandler.Instance.MCProjectPath);
                    if (Directory.Exists(path))
                    {
                        foreach (string file in Directory.GetFiles(path, "*.xml", SearchOption.AllDirectories))
                        {
                            string name = Path.GetFileNameWithoutExtension(file);
                            _tree.Nodes.Add(name, name).Tag = file;
                        }
                    }
                }
                return _tree;
            }
        }
        /// <summary>
        /// 在工作台中打开窗体, 或以对话框显示
        /// </summary>
        public void Simulation(TreeNode item, FormShowType showType)
        {
            Form form = this.CreateForm(item);
            if (form == null) return;
            if (showType == FormShowType.Dialog)
            {
                // ShowDialog blocks until the dialog closes, and a dialog form is not stored in
                // ViewContentDic.
                form.ShowDialog(WorkbenchSingleton.Workbench);
                return;
            }
            form.MdiParent = WorkbenchSingleton.Workbench;
            // The indexer replaces an earlier entry with the same name and does not close the form
            // that was there.
            WorkbenchSingleton.Workbench.ViewContentDic[item.Name] = form;
            form.Show();
        }
        /// <summary>
        /// 在面板中打开窗体
        /// </summary>
        public void Simulation(TreeNode item, Panel panelControl)
        {
            Form form = this.CreateForm(item);
            if (form == null) return;
            // A Form can only be added to another control's Controls when TopLevel is false;
            // otherwise Add throws ArgumentException.
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            // Removes whatever the panel held before, so it then contains only this form.
            panelControl.Controls.Clear();
            panelControl.Controls.Add(form);
            form.Show();
        }
        private Form CreateForm(TreeNode item)
        {
            // A form name with no node in Tree reaches this point as null; it is logged and
            // nothing opens.
            if (item == null)
            {
                LoggingService.Error("工程中没有此窗体文件");
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // Tag must hold a file path; a missing or malformed file makes Load throw.
            doc.Load(item.Tag as string);
            Form form = new Form();
            this.SetControl(form, doc.DocumentElement);
            return form;
        }
        //以元素的属性设置控件, 子元素为子控件
        private void SetControl(Control control, XmlElement element)
        {
            foreach (XmlAttribute attr in element.Attributes)
            {
                // The attribute name must match a property name exactly; names with no matching
                // property, such as xmlns:xsi, are skipped.
                PropertyDescriptor property = TypeDescriptor.GetProperties(control)[attr.Name];
                if (property == null) continue;
                // Text is converted by the property's TypeConverter using invariant culture:
                // Dock="Fill" becomes DockStyle.Fill, and Text="保存" is used as is. A value that
                // cannot be converted throws.
                property.SetValue(control, property.Converter.ConvertFromInvariantString(attr.Value));
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                // Text, comment and other non-element nodes are ignored.
                if (child == null) continue;
                // The element name is a System.Windows.Forms type, so <Button> creates a Button.
                // An unknown name throws TypeLoadException because throwOnError is true. Each
                // child is fully set up before it is added, in document order.
                Control childControl = (Control)Activator.CreateInstance(typeof(Control).Assembly.GetType("System.Windows.Forms." + child.Name, true));
                this.SetControl(childControl, child);
                control.Controls.Add(childControl);
            }
        }
    }
}
