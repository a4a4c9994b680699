/*
 * Holds components in a dictionary keyed by string, and takes every read and write under one
 * private lock so several threads can share it. A component added without a key gets a fresh GUID
 * key that is never returned to the caller. Such an entry can't be fetched with Get, and can only
 * be removed by searching for the object itself. Dispose clears the store and sets the lock object
 * to null, so any later call that locks throws.
 */
using System;
using System.Collections.Generic;

namespace BrivaTec
{
    public class ComponentCollection : IDisposable
    {
        private object _syncRoot = new object();
        private Dictionary<string, IComponent> _componentHash = new Dictionary<string, IComponent>();
        protected bool IsDisposing;
        protected bool Disposed;

        public void Add(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException();
            }

            lock (_syncRoot)
            {
                // The "N" format gives 32 hex digits with no hyphens.
                _componentHash.Add(Guid.NewGuid().ToString("N"), component);
            }
        }

        public void Add(IComponent component, string key)
        {
            // A null component, or a null or empty key, throws ArgumentNullException. A duplicate
            // key throws from Dictionary.Add.
            if (component == null ||string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException();
            }
            lock (_syncRoot)
            {
                _componentHash.Add(key, component);
            }
        }

        public bool ContainsKey(string key)
        {
            // Get calls it while holding the lock, which is re-entrant.
            lock (_syncRoot)
            {
                return _componentHash.ContainsKey(key);
            }
        }

        /// <summary>
        /// 通过key获取对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IComponent Get(string key)
        {
            lock (_syncRoot)
            {
                if (this.ContainsKey(key))
                {
                    return _componentHash[key];
                }
                // A missing key gives null rather than an exception.
                return null;
            }
        }

        /// <summary>
        /// 通过对象的Referrence移除，“=“与“==”相同。
        /// </summary>
        /// <param name="component"></param>
        public void Remove(IComponent component)
        {
            lock (_syncRoot)
            {
                string key = null;
                // Linear scan that removes only the first key whose component Equals the argument,
                // so an object added twice loses one entry per call. Stored values are never null
                // because Add rejects null.
                foreach (string k in _componentHash.Keys)
                {
                    if (_componentHash[k].Equals(component))
                    {
                        key = k;
                        break;
                    }
                }
                // The removal waits until after the loop, because changing the dictionary while
                // its keys are being enumerated would throw.
                if (key != null)
                {
                    _componentHash.Remove(key);
                }
            }
        }

        /// <summary>
        /// 通过key移除对象
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            lock (_syncRoot)
            {
                if (_componentHash.ContainsKey(key))
                {
                    _componentHash.Remove(key);
                }
            }
        }

        /// <summary>
        /// 清除组件
        /// </summary>
        public void Clear()
        {
            lock (_syncRoot)
            {
                _componentHash.Clear();
            }
        }

        /// <summary>
        /// Disposed makes a second call do nothing. With disposing false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    _componentHash.Clear();
                    _syncRoot = null;
                }
                this.Disposed = true;
            }
        }

        public void Dispose()
        {
            // IsDisposing is set to true first, so the managed branch always runs from here.
            this.IsDisposing = true;
            this.Dispose(this.IsDisposing);
            GC.SuppressFinalize(this);
        }
    }
}
