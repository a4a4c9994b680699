/*
 * Places a plugin that is a WinForms Control into a Container4Control or the core's top container,
 * and shows, hides, closes or removes it. Every operation runs through Invoke, which marshals to
 * the core's SyncInvoke object when another thread is calling and otherwise runs inline. All
 * Control access therefore happens on the thread the core designates. Removing and closing also
 * unregister the plugin from the core.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrivaTec
{
    public class PluginHandle4Control : PluginHandle
    {
        public PluginHandle4Control(ICore4PluginHandle core, IPlugin plugin) : base(core, plugin)
        {
        }

        #region 容器添加相关方法

        /// <summary>
        /// 添加到指定容器
        /// </summary>
        /// <param name="key">添加时的key</param>
        /// <param name="container">添加到容器</param>
        public void AddToContainer(string key, Container4Control container)
        {
            // Fills the parent with no anchor.
            AddToContainer(key, container, DockStyle.Fill, AnchorStyles.None);
        }

        /// <summary>
        /// 添加到指定容器
        /// </summary>
        /// <param name="key">添加时的key</param>
        /// <param name="container">添加到容器</param>
        public void AddToContainer(string key, Container4Control container,DockStyle dockStyle = DockStyle.Fill, AnchorStyles anchor = AnchorStyles.None)
        {
            Invoke(delegate
            {
                Control control = _plugin as Control ;

                // Dock is set after Anchor because in WinForms each of these properties resets the
                // other; with the default DockStyle.Fill the control ends up filling its parent
                // whatever anchor was passed.
                control.Anchor = anchor;
                control.Dock = dockStyle;

                // Reaching this point on a thread other than the control's only logs a warning;
                // the add still proceeds.
                if (control.InvokeRequired)
                {
                    _core.Log(LoggerType.kWarning, "[PluginHandle4Control ] :: AddToContainer :: Control需要Invoke");
                }

                if (container != null)
                {
                    // Container4Control.Add registers the plugin under the key, names the control
                    // after the key and shows it.
                    container.Add(_plugin, key);

                }
                else
                {
                    // Without a container, the plugin goes to the core's top container and is
                    // shown here.
                    _core.Add2TopContainer(_plugin);
                    control.Show();
                }
            });

        }

        /// <summary>
        /// 从容器中移除掉
        /// </summary>
        public void RemoveFromContainer(Container4Control container, bool disposePlugin = true)
        {
            Invoke(delegate
            {
                if (container != null)
                {
                    // The container looks the control up by the plugin's InstanceId, so this
                    // detaches it only if it was added with that value as its key.
                    container.Remove(_plugin.InstanceId);
                }
                // With disposePlugin false, the plugin only leaves the container and stays
                // registered with the core and undisposed.
                if (disposePlugin)
                {
                    _core.RemovePlugin(_plugin);
                }

                //自毁
                if (disposePlugin)
                {
                    _plugin.Dispose();
                }
            });
        }

        public void Show(Container4Control container)
        {
            Invoke(delegate
            {
                Control control = _plugin as Control;
                // Both checks throw before the container is touched; a plugin that is not a
                // Control is reported before a null container.
                if (control == null)
                {
                    throw new InvalidCastException("插件转换为Control时失败。");
                }

                if (container == null)
                {
                    throw new ArgumentNullException("container");
                }

                  container.Add(_plugin);


                control.Show();
            });

        }

        public void Hide()
        {
            Invoke(delegate
            {
                Control control = _plugin as Control;
                if (control == null)
                {
                    throw new InvalidCastException("插件转换为Control时失败。");
                }

                control.Hide();
            });
        }

        public void Close()
        {
            Invoke(delegate
            {
                Control control = _plugin as Control;
                if (control == null)
                {
                    throw new InvalidCastException("插件转换为Form时失败。");
                }
                // The control is detached from whatever parent holds it, disposed, and only then
                // unregistered from the core; this path does not remove any Container4Control
                // registry entry.
                Control parent = control.Parent;
                if (parent != null)
                {
                    parent.Controls.Remove(control);
                }
                control.Dispose();
                _core.RemovePlugin(_plugin);
            });
        }
        #endregion

        #region Invoke

        //首先判断是否有sync.invoke传入，如果有就使用之，否则直接运行。

        protected void BeginInvoke(MethodInvoker method)
        {
            // Runs the delegate inline when there is no SyncInvoke or the caller is already on its
            // thread; otherwise it queues the delegate and returns without waiting.
            System.ComponentModel.ISynchronizeInvoke syncInvoke = _core.SyncInvoke;
            if (syncInvoke == null || !syncInvoke.InvokeRequired)
            {
                method();
            }
            else
            {
                syncInvoke.BeginInvoke(method, null);
            }
        }

        protected void Invoke(MethodInvoker method)
        {
            // Makes the same decision as BeginInvoke, but the marshalled call blocks until the
            // delegate finishes, so the public methods return only after their work is done.
            System.ComponentModel.ISynchronizeInvoke syncInvoke = _core.SyncInvoke;
            if (syncInvoke == null || !syncInvoke.InvokeRequired)
            {
                method();
            }
            else
            {
                syncInvoke.Invoke(method, null);
            }
        }

        #endregion
    }
}
