/*
 * Wraps a ComponentCollection together with an owner component. Add, remove, lookup and clear
 * calls are forwarded unchanged, so the container keeps that collection's locking and key rules.
 * Disposing the container disposes the collection.
 */
using System;
using System.Collections.Generic;

namespace BrivaTec
{
    public class Container : IContainer,IDisposable
    {
        private IComponent _owner;
        protected bool IsDisposing;
        private ComponentCollection _components = new ComponentCollection();

        public Container(IComponent owner)
        {
            // Owner may be null; both runtime managers create their top containers that way.
            _owner = owner;
        }

        public IComponent Owner { get { return _owner; } }

        public ComponentCollection Components { get { return _components; } }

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

        /// <summary>
        /// disposing is ignored and the collection is disposed on every call. Repeat calls reach
        /// ComponentCollection.Dispose, which guards itself.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _components.Dispose();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool ContainsKey(string key) { return _components.ContainsKey(key); }
        public IComponent Get(string key) { return _components.Get(key); }
    }
}
