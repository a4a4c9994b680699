/*
 * Hosts plugin controls inside one WinForms control and mirrors them in a ComponentCollection, so
 * each Add, Remove and Clear changes the host's child controls and the component registry
 * together. Add accepts only Control components and shows them once they are parented. The keyed
 * Add also names the control after the key, which is how Remove(string) finds it through
 * Controls.RemoveByKey. Dispose tears down the registry, every child control and then the host
 * control itself, so the container ends up disposing the host control it was given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrivaTec
{
    /// <summary>
    /// 控件形式,容器类
    /// </summary>
    public class Container4Control : IContainer
    {
        /// <summary>
        /// Plugin this container belongs to; it is stored as given and only handed back through
        /// Owner.
        /// </summary>
        private IComponent _owner;
        private Control _containerControl;
        private ComponentCollection _components;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="containerControl">The container control.</param>
        public Container4Control(IComponent owner, Control containerControl)
        {
            this._owner = owner;
            this._components = new ComponentCollection();
            this._containerControl = containerControl;
        }

        /// <summary>
        /// 所属插件
        /// </summary>
        public IComponent Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// 容器控件
        /// </summary>
        public Control ContainerControl
        {
            get { return _containerControl; }
        }

        public ComponentCollection Components
        {
            get { return _components; }
        }

        /// <summary>
        /// 采用默认的key,启动添加
        /// </summary>
        /// <param name="component"></param>
        public void Add(IComponent component)
        {
            // A component that is not a Control is rejected before anything changes, so a failed
            // Add leaves both the host and the registry untouched.
            Control control = component as Control;
            if (control == null)
            {
                throw new InvalidCastException("添加的组件不是Control组件.");
            }

            // The control is parented first and registered second; Show then makes it visible even
            // if it was hidden before being added.
            _containerControl.Controls.Add(control);
            _components.Add(component);

            control.Show();

        }
        /// <summary>
        /// 启动添加
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="key">The key.</param>
        public void Add(IComponent component, string key)
        {
            Control control = component as Control ;
            if (control == null)
            {
                throw new InvalidCastException("添加的组件不是Control组件.");
            }

            // A duplicate key throws here, before the control is renamed or placed.
            _components.Add(component, key);

            // Naming the control with the key is what lets Remove(string) find it, because
            // ControlCollection.RemoveByKey matches on the Name property.
            control.Name = key;
            _containerControl.Controls.Add(control);

            control.Show();
        }

        /// <summary>
        /// 从容器中移除组件
        /// </summary>
        /// <param name="component">The component.</param>
        public void Remove(IComponent component)
        {
            // Scans the host's children for the same control; a component that is not a Control
            // skips this search and is only dropped from the registry.
            Control targetControl = component as Control;
            Control control = null;
            if (targetControl != null)
            {
                foreach (Control ctl in _containerControl.Controls)
                {
                    if (ctl.Equals(targetControl))
                    {
                        control = ctl;
                        break;
                    }
                }
                if (control != null)
                {
                    _containerControl.Controls.Remove(control);
                }
            }
            // Registry removal runs whether or not the control was found among the children.
            _components.Remove(component);
        }

        /// <summary>
        /// 从容器中移除组件
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(string key)
        {
            // RemoveByKey removes the first child whose Name matches the key and does nothing when
            // none does. This matches controls added through the keyed Add, where Name was set to
            // the key.
            _containerControl.Controls.RemoveByKey(key);
            _components.Remove(key);
        }

        public void Clear()
        {
            // Both sides are emptied; the child controls are detached from the host but not
            // disposed by this call.
            _containerControl.Controls.Clear();
            _components.Clear();
        }

        /// <summary>
        /// Only the disposing path does work: it disposes the registry, then every child control,
        /// then the host control passed to the constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _components.Dispose();
                foreach (Control c in _containerControl.Controls)
                {
                    c.Dispose();
                }
                _containerControl.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Lookups consult the registry only, not the host's child controls.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return _components.ContainsKey(key);
        }

        public IComponent Get(string key)
        {
            return _components.Get(key);
        }
    }
}
