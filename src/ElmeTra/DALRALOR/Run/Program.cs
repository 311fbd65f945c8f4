/*
 * Entry point: creates the main window and registers it as WorkbenchSingleton.Workbench before
 * applying the saved menu and toolbar, because forms opened through RunEngine need that instance
 * as their MDI parent. Only after this does it start the message loop.
 */
using System;
using System.Windows.Forms;
using Zenrolor.Gui.Run.Global;
using Zenrolor.Gui.Workbench;

namespace Zenrolor.Gui.Run
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Workbench.Workbench workbench = new Workbench.Workbench();
            WorkbenchSingleton.Workbench = workbench;
            AppConfigHandler.Instance.InitCustomerMenuAndToolStrip(workbench.TopMenu, workbench.ToolBar);
            Application.Run(workbench);
        }
    }
}
