// 替身(stand-in): SharpDevelop 的 ICSharpCode.Core 中 Run 用到的服务, 只含被调用的成员
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ICSharpCode.Core
{
    public static class LoggingService
    {
        public static void Debug(object message)
        {
            Console.Out.WriteLine("DEBUG " + message);
        }

        public static void Error(object message)
        {
            // This stub prints to standard error; SharpDevelop's LoggingService logs through its
            // configured logger.
            Console.Error.WriteLine("ERROR " + message);
        }
    }

    public static class ResourceService
    {
        /// <summary>
        /// 程序目录下 Resources/名称.png, 没有时返回 null
        /// </summary>
        public static Image GetImageResource(string name)
        {
            string file = Path.Combine(Application.StartupPath, "Resources", name + ".png");
            return File.Exists(file) ? Image.FromFile(file) : null;
        }
    }
}
