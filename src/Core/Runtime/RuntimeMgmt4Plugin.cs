/*
 * Creates and tracks plugin instances from a map of configuration models keyed by component id.
 * Init stores that map and at once creates each model whose type matches this manager's tag and
 * that is marked auto-start. CreatePlugin takes the next instance id from the cache and builds and
 * initializes the plugin through Invoke, on the invoker's thread when one is set. It then records
 * the plugin in the cache. Placing it in the top container is a separate call to Add2TopContainer.
 * Lookups go to the cache, and Remove drops the instance from both stores.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using BrivaTec.Core.Collection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Reflection;
using BrivaTec.Core.ComponentModel;
using BrivaTec;

namespace BrivaTec.Core.Runtime
{
    /// <summary>
    /// 获取ComponentType的类
    /// </summary>
    class RuntimeMgmt4Plugin : RuntimeMgmt4Component, IDisposable
    {
        /// <summary>
        /// Cache of live plugins, searched by instance id, by component id and alias, by component
        /// id, or by user object.
        /// </summary>
        private Collection4Cache<IPlugin> _pluginCollection;
        private Dictionary<string, UTPluginModel> _pluginModels;//通过COMPONENT ID
        /// <summary>
        /// Only models whose NType, cast to int, equals this tag are auto-created.
        /// </summary>
        private int _componentTag = -1;
        private IContainer _topContainer = null;
        /// <summary>
        /// Per-instance lock that serializes CreatePlugin; Dispose sets it to null.
        /// </summary>
        private object _syncroot = new object();

        public RuntimeMgmt4Plugin(ICore core, ISynchronizeInvoke syncInvoke, AppConfigObject cfgObj, int componentTag)
            : base(core, syncInvoke, cfgObj)
        {
            // The top container has no owner, and plugins enter it only through Add2TopContainer.
            _topContainer = new Container(null);
            _pluginCollection = new Collection4Cache<IPlugin>();
            _componentTag = componentTag;
        }

        /// <summary>
        /// 根据配置节点进行初始化配置信息
        /// </summary>
        public void Init(Dictionary<string, UTPluginModel> pModels)
        {
            // The caller's dictionary is stored as is, so the Clear in Dispose empties the
            // caller's map too.
            _pluginModels = pModels;

            OnIniting();
        }

        protected virtual void OnIniting()
        {
            foreach (UTPluginModel pModel in _pluginModels.Values)
            {
                if ((int)pModel.NType == _componentTag && pModel.AutoStart)
                {
                    // Auto-started plugins get no user object, and StartParams is passed as the
                    // init data.
                    CreatePlugin(pModel.ID, pModel.AliasName, null, pModel.StartParams);
                }
            }
        }

        /// <summary>
        /// 用于在代码手动加载插件，需要配置节点有配置信息
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="instanceAlias"></param>
        /// <param name="userObj"></param>
        /// <returns></returns>
        public IPlugin CreatePlugin(string componentId, string instanceAlias,object userObj, string data)
        {
            lock (_syncroot)
            {
                MethodInvoker ivk = null;

                IPlugin plugin = null;
                UTPluginModel pModel = null;
                // The instance id is taken before the component id is checked against the models.
                string instanceId = _pluginCollection.NextInstanceId(componentId);

                // Same lock again; Monitor locks are re-entrant, so this does not block.
                lock (_syncroot)
                {
                    if (_pluginModels.ContainsKey(componentId))
                    {
                        pModel = _pluginModels[componentId];

                        if (ivk == null)
                        {
                            // Creation and Init run together inside the delegate. With an invoker,
                            // both happen on its thread while this thread waits.
                            ivk = delegate()
                            {
                                plugin = ComponentFactory.Create(pModel) as IPlugin;
                                if (plugin == null)
                                {
                                    // A factory result that isn't an IPlugin throws here, before
                                    // anything is added to the cache.
                                    throw new InvalidCastException(string.Format("创建组件ComponentId:{0},Alias:{1},tag:{2}失败。", componentId, instanceAlias, _componentTag));
                                }

                                plugin.Init(_core, _appConfigObj,new PluginInitArgs()
                                    {
                                        ComponentId = componentId,
                                        Alias = instanceAlias,
                                        InstanceId = instanceId,
                                        UserState = userObj,
                                        Data = data
                                    });
                            };
                        }

                        Invoke(ivk);

                        // Added after Init, so the cache holds only initialized plugins. The
                        // plugin is not put in the top container here.
                        _pluginCollection.Add(componentId, instanceId, plugin);
                        if (plugin != null)
                        {
                            _core.Log(LoggerType.kDebug, "【CreatePlugin】::【{0}|{1}】::[Runtime4Mgmt4Plugin]  =====> 创建plugin信息,insId:{0},guid:{1}", plugin.InstanceId, plugin.GUID);
                        }
                        return plugin;
                    }
                    else
                    {
                        // An unknown component id throws rather than returning null.
                        throw new KeyNotFoundException(string.Format("未从配置文件的找到Id为{0}的Plugin配置节点。", componentId));
                    }
                }
            }
        }

        public IPlugin FindPlugin(string instanceId)
        {
            return _pluginCollection.Find(instanceId);
        }

        public IPlugin FindPlugin(string componentId, string alias)
        {
            return _pluginCollection.Find(componentId, alias);
        }

        public List<IPlugin> FindPlugins(string componentId)
        {
            return _pluginCollection.FindList(componentId);
        }

        /// <summary>
        /// 通过用户对象查找plugin
        /// </summary>
        /// <param name="userObj"></param>
        /// <returns></returns>
        public List<IPlugin> FindPluginsByUserObj(object userObj)
        {
            return _pluginCollection.FindList(userObj);
        }

        public List<IPlugin> FindAll()
        {
            return _pluginCollection.FindAll();
        }

        public override void Remove(IComponent plugin)
        {
            if (plugin != null)
            {
                _core.Log(LoggerType.kDebug, "【RemovePlugin】::【{0}|{1}】====>[Runtime4Plugin] :: 移除插件，instanceid:{0},guid:{1}", plugin.InstanceId, plugin.GUID);
            }
            // Removed by instance id from both the cache and the top container. A plugin that
            // never entered the container leaves the container unchanged.
            _pluginCollection.Remove(plugin.InstanceId);
            _topContainer.Remove(plugin.InstanceId);
        }

        public void Add2TopContainer(IPlugin plugin)
        {
            // Checked first because ComponentCollection.Add throws on a duplicate key, so a second
            // call for the same instance does nothing.
            if (!_topContainer.ContainsKey(plugin.InstanceId))
            {
                _topContainer.Add(plugin, plugin.InstanceId);
            }
        }

        #region IDispose
        public bool Disposing { get; private set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposal runs in this order: container, model map, cache. The lock object and invoker
        /// are dropped last, so CreatePlugin cannot lock afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (_topContainer != null)
                    {
                        _topContainer.Dispose();
                    }

                    if (_pluginModels != null)
                        _pluginModels.Clear();
                    if (_pluginCollection != null)
                    {
                        _pluginCollection.Dispose();
                    }
                    _syncroot = null;
                    _syncInvoker = null;
                }
            }
            IsDisposed = true;
        }

        public void Dispose()
        {
            Disposing = true;
            // Disposing is set to true first, so the managed branch always runs.
            this.Dispose(Disposing);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    
}
