/*
 * Creates and tracks utility instances from configuration models keyed by component id. Init
 * stores the map and creates every model marked auto-start, without checking the component tag.
 * CreateUtility builds the object through Invoke and initializes it on the calling thread. It then
 * records the utility in both the cache and the top container. The lock is static, so creation is
 * serialized across every instance of this manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using BrivaTec.Core.Collection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using BrivaTec.Core.ComponentModel;

namespace BrivaTec.Core.Runtime
{
    /// <summary>
    /// 运行时管理
    /// </summary>
    class RuntimeMgmt4Utility : RuntimeMgmt4Component, IDisposable
    {
        private Collection4Cache<IUtility> _utilityCollection;
        private Dictionary<string, UTUtilityModel> _utilityModels;//通过COMPONENT ID
        private int _componentTag = -1;

        private IContainer _topContainer = null;
        private static object _syncroot = new object();

        public RuntimeMgmt4Utility(ICore core, ISynchronizeInvoke syncInvoke, AppConfigObject cfgObj, int componentTag)
            : base(core, syncInvoke, cfgObj)
        {
            _topContainer = new Container(null);
            _utilityCollection = new Collection4Cache<IUtility>();
            _componentTag = componentTag;
        }

        /// <summary>
        /// 根据配置节点进行初始化配置信息
        /// </summary>
        public void Init(Dictionary<string, UTUtilityModel> uModels)
        {
            _utilityModels = uModels;

            OnIniting();
        }

        protected virtual void OnIniting()
        {
            foreach (UTUtilityModel uModel in _utilityModels.Values)
            {
                // Only AutoStart is checked. Auto-created utilities get no user object, with
                // StartParams as their data.
                if (uModel.AutoStart)
                {
                    CreateUtility(uModel.ID, uModel.AliasName, null, uModel.StartParams);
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
        public IUtility CreateUtility(string componentId, string instanceAlias, object userObj, string data)
        {
            lock (_syncroot)
            {
                UTUtilityModel uModel = null;
                IUtility utility = null;
                string instanceId = _utilityCollection.NextInstanceId(componentId);

                // The indexer throws KeyNotFoundException for an unknown component id, after the
                // instance id has already been taken.
                uModel = _utilityModels[componentId];

                // Only construction is marshalled to the invoker's thread. Init below runs on the
                // caller's thread while the static lock is held.
                Invoke(delegate()
                {
                    utility = ComponentFactory.Create(uModel) as IUtility;
                });

                // Null covers both a failed creation and an object that isn't an IUtility.
                if (utility == null)
                {
                    throw new InvalidCastException("创建转换成UtilityBase的对象为空。");
                }
                utility.Init(_core, _appConfigObj,
                    new UtilityInitArgs()
                    {
                        ComponentId = componentId,
                        Alias = instanceAlias,
                        InstanceId = instanceId,
                        UserState = userObj,
                        Data = data
                    });

                // Recorded only after Init returns, so an exception from Init leaves nothing
                // registered.
                _utilityCollection.Add(componentId, instanceId, utility);
                // Keyed by the instance id, which is what Remove looks it up by.
                _topContainer.Add(utility, instanceId);
                return utility;
            }
        }

        public IUtility FindUtility(string instanceId)
        {
            return _utilityCollection.Find(instanceId);
        }

        public IUtility FindUtility(string componentId, string alias)
        {
            return _utilityCollection.Find(componentId, alias);
        }

        public List<IUtility> FindUtilities(string componentId)
        {
            return _utilityCollection.FindList(componentId);
        }

        /// <summary>
        /// 通过用户对象查找utility
        /// </summary>
        /// <param name="userObj"></param>
        /// <returns></returns>
        public List<IUtility> FindUtilitiesByUserObj(object userObj)
        {
            return _utilityCollection.FindList(userObj);
        }

        public List<IUtility> FindAll()
        {
            return _utilityCollection.FindAll();
        }

        public override void Remove(IComponent component)
        {
            // component must be non-null. Both stores are cleared by its instance id, and an id
            // missing from the container changes nothing there.
            _utilityCollection.Remove(component.InstanceId);
            _topContainer.Remove(component.InstanceId);
        }

        #region IDispose
        public bool Disposing { get; private set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Clears the caller's model map, then disposes the cache and then the container. The
        /// static lock stays in place for other instances.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if(_utilityModels!=null)
                        _utilityModels.Clear();
                    if (_utilityCollection != null)
                    {
                        _utilityCollection.Dispose();
                    }
                    _topContainer.Dispose();
                }
            }
            IsDisposed = true;
        }

        public void Dispose()
        {
            // Disposing is set to true first, so the managed branch always runs.
            Disposing = true;
            this.Dispose(Disposing);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
