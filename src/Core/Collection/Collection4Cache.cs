/*
 * Keeps components in two indexes under one lock: a flat map by instance id, and a map from
 * component id to that component's instances keyed by instance id. Add writes both indexes, and
 * Remove finds the inner map again through the stored component's ComponentId, so that value must
 * match the componentId given to Add. Lookups return copies or single items taken while the lock
 * is held. NextInstanceId builds ids of the form componentId_N from the instance keys already
 * stored for one component.
 */
using System;
using System.Collections.Generic;

namespace BrivaTec.Core.Collection
{
    /// <summary>
    /// 为保持Index的一致性,组件ID与Component对象上是重复的
    /// </summary>
    internal class Collection4Cache<T> : IDisposable
        where T : IComponent
    {
        #region Members

        /// <summary>
        /// Static, so every cache of the same closed type T shares this one lock, even across
        /// separate cache instances.
        /// </summary>
        private static Object _syncRoot = new Object();

        /// <summary>
        /// Instance id to component; FindAll and the user-object search scan this map.
        /// </summary>
        private Dictionary<String, T> _componentList = new Dictionary<String, T>();

        /// <summary>
        /// Component id to its instances keyed by instance id; the alias lookup and FindList by
        /// component id read this map.
        /// </summary>
        private Dictionary<String, Dictionary<String, T>> _components = new Dictionary<string, Dictionary<string, T>>();

        #endregion

        #region Constructor

        public Collection4Cache()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 添加一个Component对象缓存
        /// </summary>
        public void Add(String componentId, String instanceId, T component)
        {
            // A repeated instance id overwrites the earlier entry in both maps rather than
            // throwing.
            lock (_syncRoot)
            {
                //Add By Type
                _componentList[instanceId] = component;
                //Add By Name
                if (_components.ContainsKey(componentId))
                {
                    _components[componentId][instanceId] = component;
                }
                else
                {
                    _components.Add(componentId, new Dictionary<String, T> { { instanceId, component } });
                }
            }
        }

        /// <summary>
        /// 移除一个Component对象缓存
        /// </summary>
        public void Remove(String instanceId)
        {
            lock (_syncRoot)
            {
                // Unknown ids are ignored, so removing the same id twice does nothing the second
                // time.
                if (!_componentList.ContainsKey(instanceId)) return;

                T module = _componentList[instanceId];
                // The inner map is located through the component's own ComponentId, not a caller
                // argument, and the inner map is kept even when it becomes empty.
                String componentId = module.ComponentId;
                _components[componentId].Remove(instanceId);
                _componentList.Remove(instanceId);
            }
        }

        /// <summary>
        /// 根据实例ID查找符合的Component对象
        /// </summary>
        public T Find(String instanceId)
        {
            // Find and the other lookups take the lock Add and Remove hold, so they never read a
            // dictionary another thread is changing.
            lock (_syncRoot)
            {
                if (_componentList.ContainsKey(instanceId))
                {
                    return _componentList[instanceId];
                }

                return default(T);
            }
        }

        /// <summary>
        /// 根据组件ID以及实例别名查找符合的Component对象
        /// </summary>
        public T Find(String componentId, String instanceAlias)
        {
            lock (_syncRoot)
            {
                if (_components.ContainsKey(componentId))
                {
                    var instances = _components[componentId];
                    // When several instances share an alias, the first one in the inner
                    // dictionary's enumeration wins; an unknown component id or alias yields
                    // default(T), which is null for reference types.
                    foreach (var component in instances.Values)
                    {
                        if (component.AliasInstance == instanceAlias)
                        {
                            return component;
                        }
                    }
                }
                return default(T);
            }
        }

        /// <summary>
        /// 根据组件ID查找符合的Component对象列表
        /// </summary>
        public List<T> FindList(String componentId)
        {
            lock (_syncRoot)
            {
                if (_components.ContainsKey(componentId))
                {
                    // A copy, so callers can iterate without holding the lock; an unknown
                    // component id gives null, not an empty list.
                    return new List<T>(_components[componentId].Values);
                }
                return null;
            }
        }
        
        /// <summary>
        /// 根据UserObject关键字在集合里查找
        /// </summary>
        public List<T> FindList(Object userObject)
        {
            List<T> list = new List<T>();
            lock (_syncRoot)
            {
                // Always returns a list, empty when nothing matches; matching calls the
                // component's UserObject.Equals with the argument.
                foreach (T component in _componentList.Values)
                {
                    // A component with a null UserObject does not match.
                    if (component.UserObject != null && component.UserObject.Equals(userObject))
                    {
                        list.Add(component);
                    }
                }
            }
            return list;
        }
        

        /// <summary>
        /// 查找集合中的所有对象
        /// </summary>
        public List<T> FindAll()
        {
            lock (_syncRoot)
            {
                // Snapshot copy of every stored component.
                return new List<T>(_componentList.Values);
            }
        }

        /// <summary>
        /// Takes the number after the last '_' in each existing instance id and returns one more
        /// than the largest. Example: keys Cam_0 and Cam_3 give Cam_4, while an unknown id or an
        /// empty inner map gives Cam_0. A key whose last segment is not an integer makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public String NextInstanceId(String componentId)
        {
            int maxIndex = 0;
            lock (_syncRoot)
            {
                if (_components.ContainsKey(componentId))
                {
                    int indexValue = 0;
                    List<String> instances = new List<string>(_components[componentId].Keys);
                    foreach (String s in instances)
                    {
                        String[] array = s.Split(new Char[] { '_' });
                        indexValue = Convert.ToInt32(array[array.Length - 1]);
                        if (indexValue >= maxIndex)
                        {
                            maxIndex = indexValue + 1;
                        }
                    }
                }
            }

            return componentId + "_" + maxIndex;
        }

        #endregion

        #region Dispose

        public Boolean Disposing { get; private set; }

        public Boolean IsDisposed { get; private set; }

        protected  virtual void Dispose(Boolean disposing)
        {
            // Clears both maps only on the first call; the cache can still take new entries
            // afterwards.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    lock (_syncRoot)
                    {
                        _componentList.Clear();
                        _components.Clear();
                    }
                }
            }
            IsDisposed = true;
        }

        public void Dispose()
        {
            // Disposing is set before the call, so this path always runs the managed clear-out.
            Disposing = true;
            Dispose(Disposing);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
