/*
 * Runs the action commands of custom menus. The command value is treated as a full type name and
 * looked up first in already loaded assemblies, then in the DLLs of the plug-in folder. The type
 * is created, given the clicked item as Owner and run. A name that matches no type is logged and
 * otherwise ignored.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.Core;
using Zenrolor.Gui.Run.Global;

namespace Zenrolor.ActionService
{
    /// <summary>
    /// 动作服务: 执行自定义菜单的动作命令
    /// </summary>
    public class Service
    {
        private static Service instance = null;
        private Service() { }
        public static Service Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Service();
                }
                return instance;
            }
        }
        /// <summary>
        /// 按类全名创建命令, 以 sender 为 Owner 执行
        /// </summary>
        public void Run(object sender, string commandValue)
        {
            Type type = this.FindType(commandValue);
            if (type == null)
            {
                LoggingService.Error("找不到动作命令: " + commandValue);
                return;
            }
            // Passing true also allows a non-public parameterless constructor. A type that is not
            // an AbstractCommand makes the cast throw InvalidCastException.
            AbstractCommand command = (AbstractCommand)Activator.CreateInstance(type, true);
            command.Owner = sender;
            command.Run();
        }
        //先查已加载的程序集, 再查扩展类库路径下的类库
        private Type FindType(string commandValue)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // This overload of Assembly.GetType returns null instead of throwing when the type
                // is absent, so the loop simply moves on; the first assembly that has the type
                // wins.
                Type type = assembly.GetType(commandValue);
                if (type != null) return type;
            }
            string path = Path.Combine(Application.StartupPath, AppConfigHandler.Instance.ZenrolorPlugInPath);
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*.dll"))
                {
                    // Each DLL is loaded with LoadFrom until one defines the type. A loaded DLL
                    // stays in the AppDomain, so the next lookup finds the type in the loop above.
                    Type type = Assembly.LoadFrom(file).GetType(commandValue);
                    if (type != null) return type;
                }
            }
            return null;
        }
    }
}
