/*
 * Tracks which forms are under permission control and which of them the current operating-system
 * account may open, taken from the RunSchema Purview table. The lists are loaded on the first
 * access to Instance, but only if the schema file exists. After that they change only when
 * GetPurview is called again. GetPurview clears and refills the same list objects, so references
 * obtained earlier see the new contents.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Zenrolor.Gui.Run.Global
{
    /// <summary>
    /// 当前用户(运行程序的系统帐户)及其窗体权限
    /// </summary>
    public class UserInfo
    {
        private static UserInfo instance = null;
        private List<string> _allFormPurview = new List<string>();
        private List<string> _purviewList = new List<string>();
        private UserInfo() { }
        public static UserInfo Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UserInfo();
                    // When the schema is absent at first access, both lists stay empty.
                    if (RunSchema.Instance.Exists())
                    {
                        instance.GetPurview();
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// 受权限控制的窗体
        /// </summary>
        public List<string> AllFormPurview
        {
            get { return _allFormPurview; }
        }
        /// <summary>
        /// 当前用户可打开的窗体
        /// </summary>
        public List<string> PurviewList
        {
            get { return _purviewList; }
        }
        /// <summary>
        /// 读取权限表并刷新权限列表
        /// </summary>
        public DataTable GetPurview()
        {
            // Throws if the schema file is missing; callers outside Instance must check Exists
            // first.
            DataTable purviewTable = RunSchema.Instance.GetPurviewTable();
            this._allFormPurview.Clear();
            this._purviewList.Clear();
            if (purviewTable != null)
            {
                foreach (DataRow row in purviewTable.Rows)
                {
                    // For rows (current user, Customer) and (other, Order), AllFormPurview becomes
                    // [Customer, Order] and PurviewList becomes [Customer]. Duplicate rows are
                    // kept, and an empty cell gives an empty string.
                    string formName = row["FormName"].ToString();
                    this._allFormPurview.Add(formName);
                    // Exact, case-sensitive comparison with the account name.
                    if (row["UserName"].ToString() == Environment.UserName)
                    {
                        this._purviewList.Add(formName);
                    }
                }
            }
            return purviewTable;
        }
    }
}
