/*
 * Base class for non-visual utility components. Init stores the core and the identity values from
 * args, then calls OnInitConfigObject and OnInit in that order; a "default" container is
 * registered in the constructor. Dispose releases the containers once and clears Core, after which
 * Containers returns null.
 */
using System;

namespace BrivaTec.Utilities
{
    /// <summary>
    /// 一般的功能类。
    /// </summary>
    public class UtilityBase : IUtility
    {
        protected  ICore4Utility Core = null;

        /// <summary>
        /// Looks up the entry added under "default" in the constructor; it throws once Dispose has
        /// set _containers to null.
        /// </summary>
        protected Container DefaultContainer => _containers["default"] as Container;


        #region Implement IUtility 接口实现
        private string _guid = Guid.NewGuid().ToString("N");
        private string _instanceId = string.Empty;
        private string _componentId = string.Empty;
        private string _class = string.Empty;
        private string _alias = string.Empty;
        private int _tag = (int)CompTagEnum.COMP_TAG_UTILITY;
        private object _userState = null;
        private ContainerCollection _containers;
        private bool _disposing;
        private bool _isDisposed;

        public UtilityBase()
        {
            _containers = new ContainerCollection();
            _containers.Add("default",new Container(this));
            
        }

        /// <summary>
        /// AppConfigObj is set only through OnInitConfigObject, so an override that skips the base
        /// call leaves it null. Returns true in every case.
        /// </summary>
        public bool Init(ICore4Utility core, AppConfigObject cfgObj, UtilityInitArgs args)
        {
            Core = core;
            _class = GetType().Name;
            _componentId = args.ComponentId;
            _instanceId = args.InstanceId;
            _alias = args.Alias;
            _userState = args.UserState;

            OnInitConfigObject(cfgObj);
            OnInit(args.Data);
            return true;
        }

        protected virtual void OnInit(string data)
        {
 
        }
        protected virtual void OnInitConfigObject(AppConfigObject cfgObj)
        {
            _appConfigObj = cfgObj;
        }

        public string GUID
        {
            get { return _guid; }
        }

        public string InstanceId
        {
            get { return _instanceId;}
        }

        public string ComponentId 
        {
            get { return _componentId; }
        }

        public int Tag 
        {
            get { return _tag; }
        }

        public object UserObject 
        {
            get { return _userState;}
        }

        public string ClassName 
        {
            get { return _class; }
        }

        public string AliasInstance 
        {
            get { return _alias; }
        }

        public ContainerCollection Containers 
        {
            get { return _containers; }
        }

        #endregion

        #region
        public bool Disposing
        {
            get { return _disposing; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// The first call disposes the containers when disposing is true and clears both references
        /// either way; later calls only set _isDisposed again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _containers.Dispose();
                }


                _containers = null;
                Core = null;
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            _disposing = true;
            // Disposing was set just above, so this passes true; the false branch runs only if a
            // subclass calls Dispose(false) itself.
            Dispose(Disposing);
            // No finalizer is declared here, but this keeps a subclass finalizer from running
            // after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
        private AppConfigObject _appConfigObj = null;
        public AppConfigObject AppConfigObj
        {
            get { return _appConfigObj; }
        }
    }
}
