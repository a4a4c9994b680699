/*
 * Base class for plugins shown as a WinForms UserControl. The host calls Init once with the core,
 * the config object and the identity values, then sends notices through OnNotify. OnNotify copies
 * the shared NoticeResult into a typed result and routes system notices to built-in show, hide and
 * embed handling, and app or unknown notices to virtual handlers for subclasses. UI work goes
 * through the local BeginInvoke and Invoke wrappers, which marshal to the owning thread when
 * needed and log through Core when marshalling fails. Core is assigned only in Init, so notices
 * and that logging need Init to have run first.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using BrivaTec.Core;
using BrivaTec.Widgets.MsgBox;

namespace BrivaTec.Plugins
{
    public class UserControlPluginBase : UserControl,IPlugin 
    {
        /// <summary>
        /// Built in the constructor, so it exists before Init and for the whole life of the
        /// control.
        /// </summary>
        protected IMessageBox MsgBox;//插件使用的MessageBox对象
        /// <summary>
        /// Reads the entry the constructor registers under "dialog"; the as-cast gives null if that
        /// key is later bound to anything other than a Container4Dialog.
        /// </summary>
        protected Container4Dialog DialogContainer
        {
            get
            {
                return _containers["dialog"] as Container4Dialog;
            }
        }
        /// <summary>
        /// Null until Init runs; the warning paths of OnProcessSysNotice and the catch blocks of
        /// the invoke wrappers call Log on it.
        /// </summary>
        protected ICore4Plugin Core;
        /// <summary>
        /// These explicit members forward to the Control's own Disposing and IsDisposed flags, so
        /// the plugin interface reports the same state WinForms tracks.
        /// </summary>
        bool IComponent.Disposing
        {
            get { return Disposing; }
        }

        bool IComponent.IsDisposed
        {
            get { return IsDisposed; }
        }


        /// <summary>
        /// InitializeComponent runs first so that components exists. The message box and the
        /// container collection with its "dialog" entry are created here, and Init never replaces
        /// them.
        /// </summary>
        public UserControlPluginBase()
        {
            InitializeComponent();
            MsgBox = new WinFormMessageBox(this,this);
            _containers=new ContainerCollection();
            _containers.Add("dialog",new Container4Dialog(this,this));
        }
        private AppConfigObject _appConfigObj = null;
        /// <summary>
        /// Init assigns the backing field before calling OnInitConfigObject, so this is set even
        /// when an override of that hook does not call the base.
        /// </summary>
        public AppConfigObject AppConfigObj
        {
            get { return _appConfigObj; }
        }
        /// <summary>
        /// Copies the identity values from args and stores core, then runs OnInitConfigObject
        /// before OnInit, so a subclass already has its config when it handles args.Data. It
        /// returns true in every case. An exception from either hook propagates to the caller and
        /// leaves the fields already assigned.
        /// </summary>
        public bool Init(ICore4Plugin core, AppConfigObject cfgObj, PluginInitArgs args)
        {
            // The runtime type's short name, so a subclass named SalesPanel reports "SalesPanel"
            // rather than this base class name.
            _class = this.GetType().Name;
            _componentId = args.ComponentId;
            _instanceId = args.InstanceId;
            _userState = args.UserState;
            _alias = args.Alias;
            _appConfigObj = cfgObj;
            this.Core = core;
            this.OnInitConfigObject(cfgObj);
            OnInit(args.Data);
 
            return true;
        }

        /// <summary>
        /// Empty hook; the data string arrives after Core and the config object are both set.
        /// </summary>
        protected virtual void OnInit(string data)
        {
 
        }

        /// <summary>
        /// Overrides may read cfgObj here before OnInit runs; the base version only stores it
        /// again.
        /// </summary>
        protected virtual void OnInitConfigObject(AppConfigObject cfgObj)
        {
            _appConfigObj = cfgObj;
      
        }




        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="sender">发送消息的对象</param>
        /// <param name="content">消息</param>
        /// <param name="noticeType">消息类型</param>
        /// <param name="result"></param>
        public void OnNotify(PluginHandle sender, NoticeContent content, string noticeType, ref NoticeResult result)
        {
            // The type string is matched exactly and case-sensitively. For the two known types,
            // the caller's Result, Message and ResultObj are copied into a typed result first. A
            // handler that leaves that result alone therefore still returns the caller's values,
            // and the typed object then replaces the caller's reference.
            switch (noticeType)
            {
                case "SysNotice":
                    var sysResult = new SysNoticeResult(result.Result, result.Message, result.ResultObj);
                    // content must be a SysNoticeContent here; any other type becomes null, and
                    // the read of content.Key in the handler then throws.
                    OnProcessSysNotice(sender, content as SysNoticeContent, ref sysResult);
                    result = sysResult;
                    break;
                case "AppNotice":
                    var appResult = new AppNoticeResult(result.Result, result.Message, result.ResultObj);
                    OnProcessAppNotice(sender, content as AppNoticeContent, ref appResult);
                    result = appResult;
                    break;
                default:
                    // Unknown types get the caller's result object directly, with no typed copy.
                    OnProcessUnknownNotice(sender, content, noticeType, ref result);
                    break;
            }
            

        }

        /// <summary>
        /// Not virtual, so subclasses cannot change these keys. Only a missing container and an
        /// unrecognised key write a failure result. Every other key leaves the copy made in
        /// OnNotify untouched, and the UI work it queues may finish after this returns.
        /// </summary>
        protected void OnProcessSysNotice(PluginHandle sender, SysNoticeContent content, ref SysNoticeResult result)
        {
            switch (content.Key)
            {
                case (int)SysNoticeKey.kShowDialog:
                    // The exception is thrown inside the delegate rather than here, so the caller's
                    // result still reads as handled; BeginInvoke logs the error when it runs inline,
                    // and it surfaces on the UI thread when marshalled.
                    BeginInvoke(() =>
                                    {
                                        throw new NotSupportedException("UserControlPlugin不支持kShowDialog消息。");
                                    });
                    break;
                case (int)SysNoticeKey.kShowInContainer:
                    // Data must be a Control; null or any other type, such as a string, fails here
                    // with a logged warning and no UI change.
                    var container4Show  =content.Data as Control;
                    if (container4Show == null)
                    {
                        string msg = string.Format("插件[InstanceId:{0},componentId:{1}]接收到了kShowInContainer消息，未找到Container",InstanceId,ComponentId);
                        result = new SysNoticeResult(false, "【ControlP 】 :: OnProcessSysNotice :: " + msg);
                        Core.Log(LoggerType.kWarning, msg);

                        return;
                    }
                    // Marshalled onto the container's thread because that thread owns its Controls
                    // collection. A notice from a worker thread makes InvokeRequired true, and the
                    // add is then queued rather than run here.
                    BeginInvoke(() =>
                                    {
                                        container4Show.Controls.Add(this);
                                    },container4Show);
                    break;
                // Show then BringToFront makes the control visible and puts it above its siblings
                // in the parent; kShowTaskBar below does the same.
                case (int)SysNoticeKey.kShow:
                     BeginInvoke((() =>
                         {
                             Show();
                             BringToFront();
                         }));

                    break;
                // Only hides; the control stays in its parent and can be shown again by kShow.
                case (int)SysNoticeKey.kHide:
                     BeginInvoke((() =>
                     {
                         Hide();
                     }));

                    break;
                case (int)SysNoticeKey.kShowTaskBar:
                     BeginInvoke((() =>
                     {
                         Show();
                         BringToFront();
                     }));
                    break;
                // Runs synchronously on the notifying thread, not marshalled, so an override of
                // OnInitiailized that touches controls must marshal its own calls.
                case (int)SysNoticeKey.kInit:
                    OnInitiailized();
                    break;
                default:
                    // For example, an unhandled key 42 for instance A gives a failure result whose
                    // message names A, the component id and 42, and the same text is logged with a
                    // prefix.
                    string errMsg = string.Format("插件[InstanceId:{0},componentId:{1}]接收到了{2}消息，未找到处理方法。",InstanceId,ComponentId, content.Key);
                    result = new SysNoticeResult(false, errMsg);
                    Core.Log(LoggerType.kWarning, "【ControlP 】 :: OnProcessSysNotice :: " + errMsg);
                    break;
            }
        }

        /// <summary>
        /// 处理特定于此插件的消息类型,子类请覆盖此方法，来处理自定义的消息
        /// </summary>
        protected virtual void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            // This is the default failure for every key. The key is formatted into the message, so
            // an unhandled key 7 is reported as key=7.
            result = new AppNoticeResult(false,string.Format("AppNotice处理程序中未找到处理key={0}的方法.",content.Key));

        }

        /// <summary>
        /// 接收到了未知的消息类型
        /// </summary>
        protected virtual void OnProcessUnknownNotice(PluginHandle sender, NoticeContent content, string noticeType, ref NoticeResult result)
        {
            // The failure result is a SysNoticeResult even for unknown types.
            result= new SysNoticeResult(false,string.Format("UnknownNotice中未找到处理方法，noticeType:{0}",noticeType));

        }

        /// <summary>
        /// 插件初始化完毕
        /// </summary>
        protected virtual void OnInitiailized()
        {
 
        }
 


        /// <summary>
        /// Runs method on this control's UI thread, either asynchronously or inline when already on
        /// it. If it cannot be marshalled, it is run inline instead; a failure inside the method is
        /// logged rather than surfaced, and the method is not run a second time.
        /// </summary>
        protected void BeginInvoke(MethodInvoker method)
        {
            // Set once the method starts, so a failure inside it is logged, not run again.
            bool started = false;
            MethodInvoker run = () => { started = true; method(); };
            try
            {
                // On the control's own thread InvokeRequired is false, so run executes
                // synchronously, and an exception from the method reaches the catch with started
                // already true.
                if (this != null && this.InvokeRequired)
                {
                    // Queues run and returns at once; an exception thrown later on the UI thread
                    // is outside this try.
                    base.BeginInvoke(run);
                }
                else
                {
                    run();
                }
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.kWarning, "ControlP :: BeginInvoke[1]异常,msg:{0}", ex.Message);
                // started is false only when marshalling itself threw before run began, so the
                // method is executed on the current thread. An exception from this second call is
                // not caught.
                if (!started)
                {
                    method();
                }
            }
            

        }
        /// <summary>
        /// Same policy as the overload above, but marshals to si's thread; a null si runs the
        /// method inline on the current thread.
        /// </summary>
        protected void BeginInvoke(MethodInvoker method, ISynchronizeInvoke si)
        {
            // Set once the method starts, so a failure inside it is logged, not run again.
            bool started = false;
            MethodInvoker run = () => { started = true; method(); };
            try
            {
                if (si != null && si.InvokeRequired)
                {
                    si.BeginInvoke(run, null);
                }
                else
                {
                    run();
                }
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.kWarning, "ControlP :: BeginInvoke[2]异常,msg:{0}", ex.Message);
                if (!started)
                {
                    method();
                }
            }


        }
        /// <summary>
        /// Blocks until the method has run. Control.Invoke rethrows the method's exception on the
        /// calling thread, so started is already true by then and the failure is only logged.
        /// </summary>
        protected void Invoke(MethodInvoker method)
        {
            // Set once the method starts, so a failure inside it is logged, not run again.
            bool started = false;
            MethodInvoker run = () => { started = true; method(); };
            try
            {
                if (this != null && this.InvokeRequired)
                {
                    base.Invoke(run);
                }
                else
                {
                    run();
                }
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.kWarning, "ControlP :: Invoke[1]异常,msg:{0}", ex.Message);
                if (!started)
                {
                    method();
                }
            }


        }
        /// <summary>
        /// Synchronous counterpart of the si overload of BeginInvoke; a null si runs the method
        /// inline.
        /// </summary>
        protected void Invoke(MethodInvoker method, ISynchronizeInvoke si)
        {
            // Set once the method starts, so a failure inside it is logged, not run again.
            bool started = false;
            MethodInvoker run = () => { started = true; method(); };

            try
            {
                if (si != null && si.InvokeRequired)
                {
                    si.Invoke(run, null);
                }
                else
                {
                    run();
                }
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.kWarning, "ControlP :: Invoke[2]异常,msg:{0}", ex.Message);
                if (!started)
                {
                    method();
                }
            }


        }


        #region Members for IPlugin

        /// <summary>
        /// Generated once per instance as 32 hex digits without hyphens (the "N" format),
        /// independent of the ids set in Init.
        /// </summary>
        private string _guid = Guid.NewGuid().ToString("N");
        private string _instanceId = string.Empty;
        private string _componentId = string.Empty;
        private string _class = string.Empty;
        private string _alias = string.Empty;
        /// <summary>
        /// Fixed for this base class; Init never changes it.
        /// </summary>
        private int _tag = (int)CompTagEnum.COMP_TAG_USERCONTROL_PLUGIN;
        private object _userState = null;
        private ContainerCollection _containers;

        public string GUID
        {
            get { return _guid; }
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

        public string AliasInstance
        {
            get { return _alias; }
        }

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

        #endregion
        #region IDisposable 相关代码



        /// <summary>
        /// Only the designer components are released here; the container collection keeps its
        /// entries.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region 自动生成代码

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
        #endregion

    }
}
