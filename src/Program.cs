using System;
using System.Windows.Forms;
using BrivaTec.Core;

namespace BrivaTec
{
    static class Program
    {
        /// <summary>
        /// BrivaTec.exe [componentId [instanceAlias]]: with a component id the named WinForm plugin
        /// opens first; without one the host runs with no window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Startup4WinForm startup = new Startup4WinForm();
            CoreBase core = new CoreBase();
            core.RunOnThread(CoreRunArgs.Create4WinFormApp(startup));
            if (args.Length > 0)
            {
                startup.InitCore(core, args[0], args.Length > 1 ? args[1] : null);
            }
            else
            {
                startup.InitCore(core);
            }
            Application.Run(startup);
        }
    }
}
