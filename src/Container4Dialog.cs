/*
 * Keeps a registry of dialog plugins together with the window that should own them, and parents no
 * controls. PluginHandle4WinForm adds a form here and then passes Win32Owner to Form.Show or
 * Form.ShowDialog, so the form appears owned by that window while staying top-level. Every other
 * member forwards straight to the ComponentCollection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrivaTec
{
    public class Container4Dialog : IContainer
    {
        /// <summary>
        /// Owner window that PluginHandle4WinForm passes to Form.Show and Form.ShowDialog; it is
        /// stored as given.
        /// </summary>
        private IWin32Window _win32Owner;

        public IWin32Window Win32Owner
        {
            get { return _win32Owner; }
        }

        private IComponent _owner;
        private ComponentCollection _components;

        public Container4Dialog(IComponent owner, IWin32Window win32Owner)
        {
            _owner = owner;
            _win32Owner = win32Owner;
            _components = new ComponentCollection();
        }

        public IComponent Owner
        {
            get { return _owner; }
        }

        public ComponentCollection Components
        {
            get { return _components; }
        }

        public void Add(IComponent component)
        {
            _components.Add(component);
        }
        public void Add(IComponent component, string key)
        {
            _components.Add(component, key);
        }
        public void Remove(IComponent component)
        {
            _components.Remove(component);
        }

        public void Remove(string key)
        {
            _components.Remove(key);
        }

        public void Clear()
        {
            _components.Clear();
        }

        public bool ContainsKey(string key)
        {
            return _components.ContainsKey(key);
        }

        public IComponent Get(string key)
        {
            return _components.Get(key);
        }

        /// <summary>
        /// Only the registry is disposed; the owner window is not disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _components.Dispose();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
