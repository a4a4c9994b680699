/*
 * Drives a plugin that is a WinForms Form: it embeds the form in a Container4WinForm, shows it
 * modally or modelessly, and hides, closes or removes it. Each operation runs through Invoke,
 * which marshals to the core's SyncInvoke object when called from another thread and otherwise
 * runs inline. Embedding makes the form a child window. Show and ShowDialog make it top-level
 * again and register it either in a Container4Dialog, whose owner window it is shown over, or in
 * the core's top container.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrivaTec
{
    public class PluginHandle4WinForm : PluginHandle
    {
        public PluginHandle4WinForm (ICore4PluginHandle core, IPlugin plugin) : base(core, plugin)
        {
        }

        #region 容器添加相关方法


        /// <summary>
        /// 添加到指定容器
        /// </summary>
        /// <param name="key">添加时的key</param>
        /// <param name="container">添加到容器</param>
        public void AddToContainer(string key, Container4WinForm container)
        {
            // Defaults to no border, fill docking and no anchor, so the form looks like a plain
            // panel inside the host.
            AddToContainer(key, container, FormBorderStyle.None, DockStyle.Fill, AnchorStyles.None);
        }

        /// <summary>
        /// 添加到指定容器
        /// </summary>
        /// <param name="key">添加时的key</param>
        /// <param name="container">添加到容器</param>
        public void AddToContainer(string key, Container4WinForm container, FormBorderStyle borderStyle = FormBorderStyle.None, DockStyle dockStyle = DockStyle.Fill, AnchorStyles anchor = AnchorStyles.None)
        {
            Invoke(delegate
            {
                Form form = _plugin as Form;

                // Border, anchor and dock are applied before the form is added; Dock comes after
                // Anchor because setting either resets the other, so any dock style other than
                // None wins.
                form.FormBorderStyle = borderStyle;
                form.Anchor = anchor;
                form.Dock = dockStyle;

                // A form owned by another thread only produces a warning; the add still goes
                // ahead.
                if (form.InvokeRequired)
                {
                    _core.Log(LoggerType.kWarning, "[PluginHandle4WinForm ] :: AddToContainer :: Form需要Invoke");
                }

                if (container != null)
                {
                    // Container4WinForm.Add clears TopLevel, names the form after the key, then
                    // parents and shows it.
                    container.Add(_plugin, key);
                   
                }
                else
                {
                    // With no container, the form stays top-level, is registered with the core and
                    // is shown as its own window.
                    _core.Add2TopContainer(_plugin);
                    form.Show();
                }
            });

        }

        /// <summary>
        /// 从容器中移除掉
        /// </summary>
        public void RemoveFromContainer(Container4WinForm container, bool disposePlugin = true)
        {
            Invoke(delegate
            {
                if (container != null)
                {
                    // Matching is by InstanceId, so only a form added under that key is detached
                    // from the host.
                    container.Remove(_plugin.InstanceId);
                }
                // With disposePlugin false, the form leaves the container but stays registered and
                // undisposed.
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

        /// <summary>
        /// Modal 框
        /// </summary>
        public void ShowDialog(Container4Dialog container = null)
        {
            Invoke(delegate
                {
                    Form form = _plugin as Form;
                    if (form == null)
                    {
                        throw new InvalidCastException("插件转换为Form时失败。");
                    }

                    // Showing a form modally or with an owner needs a top-level form, so TopLevel
                    // is restored in case the form was embedded earlier.
                    form.TopLevel = true;

                    if (container != null)
                    {
                        container.Add(_plugin);

                        // ShowDialog blocks inside Invoke until the dialog closes, so on the
                        // marshalled path the calling thread waits that long too.
                        form.ShowDialog(container.Win32Owner);
                    }
                    else
                    {
                        _core.Add2TopContainer(_plugin);

                        // Without a dialog container, the form is registered with the core and
                        // ShowDialog makes the currently active window its owner.
                        form.ShowDialog();
                    }
                });

        }

        /// <summary>
        /// 显示，Modaless 框
        /// </summary>
        public void Show(Container4Dialog container = null)
        {
            Invoke(delegate
            {
                Form form = _plugin as Form;
                if (form == null)
                {
                    throw new InvalidCastException("插件转换为Form时失败。");
                }

                form.TopLevel = true;

                if (container != null)
                {
                    container.Add(_plugin);

                    // Returns once the form is shown; the owner window keeps the form in front of
                    // itself and minimizes it along with itself.
                    form.Show(container.Win32Owner);
                }
                else
                {
                    _core.Add2TopContainer(_plugin);

                    form.Show();
                }
            });

        }

        public void Hide()
        {
            Invoke(delegate
            {
                Form form = _plugin as Form;
                if (form == null)
                {
                    throw new InvalidCastException("插件转换为Form时失败。");
                }

                form.Hide();
            });
        }

        public void Close()
        {
            Invoke(delegate
            {
                Form form = _plugin as Form;
                if (form == null)
                {
                    throw new InvalidCastException("插件转换为Form时失败。");
                }
                // An embedded form is detached from its host before Close, and the plugin is then
                // unregistered from the core.
                Control parent = form.Parent;
                if (parent != null)
                {
                    parent .Controls.Remove(form);
                }
                form.Close();
                _core.RemovePlugin(_plugin);
            });
        }
        #endregion

        #region Invoke

        //首先判断是否有sync.invoke传入，如果有就使用之，否则直接运行。

        protected void BeginInvoke(MethodInvoker method)
        {
            // Runs inline when there is no SyncInvoke or no marshalling is needed; otherwise it
            // posts the delegate and returns at once.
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
            // Works like BeginInvoke but waits for the marshalled delegate to finish before
            // returning.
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
