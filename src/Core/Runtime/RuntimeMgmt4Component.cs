/*
 * Base for the runtime managers. It holds the core, an optional synchronizing invoker and the
 * config object. It also offers two helpers that run a delegate on the invoker's thread when that
 * is needed. With no invoker, or when the caller is already on the invoker's thread, both helpers
 * run the delegate directly.
 */
using System.Windows.Forms;
using System.ComponentModel;
using BrivaTec.Core.Collection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Reflection;
using BrivaTec.Core.ComponentModel;

namespace BrivaTec.Core.Runtime
{
    /// <summary>
    /// 运行时管理
    /// </summary>
    class RuntimeMgmt4Component
    {
        protected ICore _core;
        protected ISynchronizeInvoke _syncInvoker = null;
        protected AppConfigObject _appConfigObj;

        public RuntimeMgmt4Component(ICore core, ISynchronizeInvoke syncInvoker, AppConfigObject cfgObj)
        {
            _core = core;
            _syncInvoker = syncInvoker;
            _appConfigObj = cfgObj;
        }

        /// <summary>
        /// 移除Component
        /// </summary>
        /// <param name="component"></param>
        public virtual void Remove(IComponent component) { }

        /// <summary>
        /// 异步调用
        /// </summary>
        /// <param name="method"></param>
        protected void BeginInvoke(MethodInvoker method)
        {
            // Read into a local so the check and the call use the same value.
            ISynchronizeInvoke sinvoker = _syncInvoker;
            if (sinvoker == null || !sinvoker.InvokeRequired)
            {
                method();
            }
            else
            {
                // Queues the delegate and returns without waiting for it to run.
                sinvoker.BeginInvoke(method, null);
            }
        }

        protected void Invoke(MethodInvoker method)
        {
            ISynchronizeInvoke sinvoker = _syncInvoker;
            if (sinvoker == null || !sinvoker.InvokeRequired)
            {
                method();
            }
            else
            {
                // Blocks until the delegate has run on the invoker's thread.
                sinvoker.Invoke(method, null);
            }
        }
    }

}
