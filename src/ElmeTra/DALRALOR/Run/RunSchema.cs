/*
 * Points at RunSchema.xml in the system configuration folder beside the executable and reads its
 * permission table. The path is fixed when the singleton is first created.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace Zenrolor.Gui.Run.Global
{
    /// <summary>
    /// 运行架构: 系统配置路径下的 RunSchema.xml
    /// </summary>
    public class RunSchema
    {
        private static RunSchema instance = null;
        private string _schemaFile = string.Empty;
        private RunSchema()
        {
            this._schemaFile = Path.Combine(Application.StartupPath, AppConfigHandler.Instance.SysConfigPath, "RunSchema.xml");
        }
        public static RunSchema Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RunSchema();
                }
                return instance;
            }
        }
        public bool Exists()
        {
            return File.Exists(this._schemaFile);
        }
        /// <summary>
        /// 读取权限表 Purview (UserName, FormName)
        /// </summary>
        public DataTable GetPurviewTable()
        {
            DataSet ds = new DataSet();
            // ReadXml infers the schema, so repeated <Purview> elements with UserName and FormName
            // become rows of table "Purview". Without such elements the table is missing and null
            // is returned, and a missing file makes ReadXml throw.
            ds.ReadXml(this._schemaFile);
            return ds.Tables["Purview"];
        }
    }
}
