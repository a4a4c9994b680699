/*
 * Holds run arguments that can only be built through two factories: a WinForms variant that stores
 * a form as the synchronous invoker, and a console variant that has none.
 */
using System;
using System.Windows.Forms;

namespace BrivaTec
{
    public class CoreRunArgs
    {
        #region Public Property

        public Form SyncInvoker { get; private set; }

        public String Data { get; private set; }

        #endregion

        #region Create

        /// <summary>
        /// Private, so instances come only from the two Create methods.
        /// </summary>
        private CoreRunArgs()
        {
        }

        /// <summary>
        /// 为WinForm进程创建参数
        /// </summary>
        /// <param name="syncInvoke">该值不能为空</param>
        public static CoreRunArgs Create4WinFormApp(Form syncInvoke, String data = null)
        {
            return new CoreRunArgs() { SyncInvoker = syncInvoke, Data = data };
        }

        /// <summary>
        /// 为Console进程创建参数
        /// </summary>
        public static CoreRunArgs Create4ConsoleApp(String data = null)
        {
            // SyncInvoker stays null for console processes.
            return new CoreRunArgs() { Data = data };
        }

        #endregion
    }
}
