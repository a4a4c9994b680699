/*
 * Maps string keys to a plugin's containers and serializes access to the dictionary with a private
 * lock. Containers can be looked up by key or by position. Removing one through this collection
 * also disposes it, so the collection owns every container added to it. Dispose disposes every
 * remaining container and then drops the lock object, after which the locking members can no
 * longer be used.
 */
using System;
using System.Collections.Generic;

namespace BrivaTec
{
    /// <summary>
    /// 容器集合
    /// </summary>
    /// <remarks>一个插件可以有多个容器,如工具栏、菜单等</remarks>
    public class ContainerCollection : IDisposable
    {
        private Dictionary<string, IContainer> _collection;
        /// <summary>
        /// Lock object taken by every member except Dispose; Dispose sets it to null, and a lock on
        /// null throws ArgumentNullException.
        /// </summary>
        private object _syncRoot = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        public ContainerCollection()
        {
            _collection = new Dictionary<string, IContainer>();
        }

        /// <summary>
        /// 集合元素数量
        /// </summary>
        public int Count
        {
            get
            {
                lock (_syncRoot)
                {
                    return _collection.Count;
                }
            }
        }

        /// <summary>
        /// 获取指定索引处的容器
        /// </summary>
        public IContainer this[int index]
        {
            get
            {
                lock (_syncRoot)
                {
                    // Position comes from a snapshot of the dictionary's keys, whose order
                    // Dictionary does not guarantee. An index is therefore only a way to walk
                    // entries 0 to Count-1, not a stable identity, and an index outside that range
                    // throws from the list.
                    List<string> keys = new List<string>(_collection.Keys);
                    string key = keys[index];
                    return _collection[key];
                }
            }
        }

        /// <summary>
        /// 获取指定识别键的容器
        /// </summary>
        public IContainer this[string key]
        {
            get
            {
                lock (_syncRoot)
                {
                    // A missing key throws KeyNotFoundException.
                    return _collection[key];
                }
            }
        }

        /// <summary>
        /// 添加一个容器
        /// </summary>
        /// <param name="key"></param>
        /// <param name="container"></param>
        public void Add(string key, IContainer container)
        {
            lock (_syncRoot)
            {
                // A duplicate key throws ArgumentException and leaves the existing container in
                // place.
                _collection.Add(key, container);
            }
        }
        /// <summary>
        /// 移除一个容器
        /// </summary>
        /// <param name="container"></param>
        /// <remarks>会Dispose</remarks>
        public void Remove(IContainer container)
        {
            lock (_syncRoot)
            {
                // The key is found by a linear Equals scan; a container that is not in the
                // collection is neither removed nor disposed.
                string key = null;
                foreach (string k in _collection.Keys)
                {
                    if (_collection[k].Equals(container))
                    {
                        key = k;
                        break;
                    }
                }
                if (key != null)
                {
                    _collection.Remove(key);
                    // Before the container is disposed, it is asked to drop a component stored
                    // under the container's own key.
                    container.Remove(key);
                    container.Dispose();
                }
            }
        }
        /// <summary>
        /// 移除一个容器
        /// </summary>
        /// <param name="key"></param>
        /// <remarks>会Dispose</remarks>
        public void RemoveByKey(string key)
        {
            lock (_syncRoot)
            {
                // A missing key throws here, before anything is removed or disposed.
                IContainer container = _collection[key];
                _collection.Remove(key);
                container.Remove(key);
                container.Dispose();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes every container without taking the lock, then empties the dictionary.
                foreach (IContainer container in _collection.Values)
                {
                    container.Dispose();
                }
                _collection.Clear();

                _syncRoot = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
