/*
 * Base class for service plugins. It records the identity the core assigns in Init, keeps a
 * ContainerCollection seeded with a "default" Container, and routes incoming notices to
 * overridable handlers. Init stores the core and the identifiers, then calls OnInitConfigObject
 * before OnInit, so data initialisation can already read AppConfigObj. OnNotify picks the handler
 * from the notice type string and copies the caller's result into a typed result and back. Dispose
 * disposes the containers once and marks the instance as disposed.
 */
using System;
using BrivaTec.Core;

namespace BrivaTec.Plugins
{
    public class ServicePluginBase : IPlugin
    {
        /// <summary>
        /// 宿主程序Core
        /// </summary>
        protected ICore4Plugin Core;

        private AppConfigObject _appConfigObj;

        /// <summary>
        /// Generated per instance in the "N" format, which is 32 hex digits without hyphens; it is
        /// independent of the InstanceId the core assigns.
        /// </summary>
        private string _GUID = Guid.NewGuid().ToString("N");

        private string _instanceId = string.Empty;
        private string _componentId = string.Empty;
        private string _class = string.Empty;
        private string _alias = string.Empty;
        private object _userState;
        /// <summary>
        /// Owned by this plugin and disposed with it; the constructor always adds a Container under
        /// "default".
        /// </summary>
        private ContainerCollection _containers;
        /// <summary>
        /// The service tag marks the plugin as a service; there is no setter.
        /// </summary>
        private int _tag = (int)PlugingTypeEnum.kService;//服务类

        protected Container DefaultContainer
        {
            get
            {
                // Returns null if the entry under "default" is not a Container, and throws
                // KeyNotFoundException if that entry has been removed.
                return _containers["default"] as Container;
            }
        }

        public ServicePluginBase()
        {
            _containers = new ContainerCollection();
            // Passes this plugin to the Container; adding a second container under "default" would
            // throw.
            _containers.Add("default", new Container(this));
        }

        public AppConfigObject AppConfigObj
        {
            get
            {
                return _appConfigObj;
            }
        }

        #region IPlugin成员

        public virtual bool Init(ICore4Plugin core, AppConfigObject cfgObj, PluginInitArgs args)
        {
            this.Core = core;

            //初始化必备属性
            this._class = this.GetType().Name;

            // args is dereferenced without a check, so Init needs non-null args.
            this._instanceId = args.InstanceId;
            this._componentId = args.ComponentId;
            this._alias = args.Alias;

            this._userState = args.UserState;

            //初始化配置对象
            this.OnInitConfigObject(cfgObj);
            
            //数据初始化
            this.OnInit(args.Data);

            // Always reports success; a failure inside the hooks can only surface as an exception.
            return true;
        }

        /// <summary>
        /// 初始化插件数据，由Init调用
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnInit(string data)
        {

        }

        /// <summary>
        /// 初始化配置对象，由Init调用
        /// </summary>
        /// <param name="cfgObj"></param>
        protected virtual void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // An override that skips the base call leaves AppConfigObj null.
            this._appConfigObj = cfgObj;
        }

        /// <summary>
        /// 处理通知信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="content"></param>
        /// <param name="noticeType"></param>
        /// <param name="result"></param>
        public void OnNotify(PluginHandle sender, NoticeContent content, string noticeType, ref NoticeResult result)
        {
            // Notice types are matched as exact, case-sensitive strings, and any other value goes
            // to OnProcessUnknownNotice.
            switch (noticeType)
            {
                case "SysNotice":
                    // The incoming result's fields seed a typed result, the handler may replace
                    // it, and the typed result is written back into the caller's ref, so callers
                    // receive a SysNoticeResult or AppNoticeResult through NoticeResult.
                    SysNoticeResult sysResult = new SysNoticeResult(result.Result,result.Message,result.ResultObj);
                    // content must be a SysNoticeContent; any other type arrives as null and
                    // reading Key in the handler throws.
                    OnProcessSysNotice(sender, content as SysNoticeContent, ref sysResult);
                    result = sysResult;
                    break;
                case "AppNotice":
                    AppNoticeResult appResult = new AppNoticeResult(result.Result, result.Message, result.ResultObj);
                    OnProcessAppNotice(sender, content as AppNoticeContent, ref appResult);
                    result = appResult;
                    break;
                default:
                    OnProcessUnknownNotice(sender, content, noticeType, ref result);
                    break;
            }
        }

        /// <summary>
        /// Not virtual, so a subclass can react to kInit only by overriding OnInitiailized.
        /// </summary>
        protected void OnProcessSysNotice(PluginHandle sender, SysNoticeContent content, ref SysNoticeResult result)
        {
            // Only kInit is handled, running OnInitiailized and reporting success; every other
            // key reports failure.
            switch (content.Key)
            {
                case (int)SysNoticeKey.kInit:
                    OnInitiailized();
                    result = new SysNoticeResult(true, "",null);
                    break;
                default:
                    result = new SysNoticeResult(false, "基类中未实现该SysNotice处理方法。", null);
                    break;
            }
        }

        /// <summary>
        /// 基类未实现,由子类实现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="content"></param>
        /// <param name="result"></param>
        protected virtual void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            // Subclasses override this to handle application notices; the default reports failure
            // with a message and no result object.
            result = new AppNoticeResult(false,"基类中未实现该AppNotice处理方法。",null);
        }

        /// <summary>
        /// 处理未知类型的Notice
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="noticeType"></param>
        /// <param name="result"></param>
        /// <param name="content"></param>
        protected virtual void OnProcessUnknownNotice(PluginHandle sender, NoticeContent content, string noticeType, ref NoticeResult result)
        {
            // Reports failure with a message that includes the unrecognised type name; for
            // example, type "Foo" ends in "[NoticeType:Foo]".
            result = new SysNoticeResult(false, string.Format("未知的Notice[NoticeType:{0}]未处理。", noticeType));
        }

        /// <summary>
        /// 当插件初始化完成（包括所有的相关配置插件初始化完成），通知触发
        /// </summary>
        protected virtual void OnInitiailized()
        {

        }

        /// <summary>
        /// 唯一标识
        /// </summary>
        public string GUID
        {
            get { return _GUID; }
        }


        public string InstanceId
        {
            get { return _instanceId; }
        }


        public string ComponentId
        {
            get { return _componentId; }
        }


        public string ClassName
        {
            get { return _class; }
        }


        /// <summary>
        /// 别名
        /// </summary>
        public string AliasInstance
        {
            get { return _alias; }
        }
        /// <summary>
        /// 用户持有的，用于和builder方法交互．
        /// </summary>
        public object UserObject
        {
            get { return _userState; }
        }

        public int Tag
        {
            get { return _tag; }
        }

        public ContainerCollection Containers
        {
            get { return _containers; }
        }

        /// <summary>
        /// True from the moment Dispose starts and stays true afterwards.
        /// </summary>
        public bool Disposing
        {
            get { return _disposing; }
        }

        #endregion

        #region IDisposable成员

        private bool _disposing = false;

        private bool _isDisposed = false;

        /// <summary>
        /// 释放资源
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // 确保仅被调用一次
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Disposes every container in the collection, including the default one.
                    _containers.Dispose();
                }
            }
            // Set outside the check, so any later call finds the instance already disposed and
            // does nothing.
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Set before Dispose(bool) is called, so the disposing flag passed in is true.
            _disposing = true;
            Dispose(Disposing);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 获取一个值，该值指示是否已讲要Dispose
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
