/*
 * Base class for plugins shown as a WinForms Form. Init stores the core, the config and the
 * identity values, and OnNotify routes notices to built-in handling or to virtual handlers for
 * subclasses. The built-in system notices show the form modally or modelessly, embed it as a
 * borderless child that fills a container, or close it. All UI work passes through the local
 * BeginInvoke and Invoke wrappers, which marshal to the form's thread or to a given object's
 * thread and fall back to inline execution when marshalling throws. Dispose also releases the
 * container collection created in the constructor.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using BrivaTec.Core;
using BrivaTec.Widgets.MsgBox;

namespace BrivaTec.Plugins
{
    public class WinFormPluginBase : Form,IPlugin 
    {
        #region Members for system
        /// <summary>
        /// Created in the constructor together with this form, so it is available before Init.
        /// </summary>
        protected IMessageBox MsgBox;//插件使用的MessageBox对象


        /// <summary>
        /// Returns the "dialog" entry added in the constructor; once Dispose sets _containers to
        /// null, this getter throws.
        /// </summary>
        protected Container4Dialog DialogContainer
        {
            get
            {
                return _containers["dialog"] as Container4Dialog;
            }
        }
        /// <summary>
        /// Assigned only in Init; the warning paths and the catch blocks of the wrappers call Log
        /// on it.
        /// </summary>
        protected ICore4Plugin Core;
        bool IComponent.Disposing
        {
            get { return Disposing; }
        }

        bool IComponent.IsDisposed
        {
            get { return IsDisposed; }
        }


        #endregion
        #region Constructor  初始化相关
        /// <summary>
        /// The containers are built here rather than in Init, so DialogContainer works before Init
        /// runs.
        /// </summary>
        public WinFormPluginBase()
        {
            InitializeComponent();
            MsgBox = new WinFormMessageBox(this,this);
            _containers = new ContainerCollection();
            _containers.Add("dialog", new Container4Dialog(this,this));
        }
        #endregion

        #region ini 相关。
        private AppConfigObject _appConfigObj = null;
        /// <summary>
        /// Init sets the field directly before calling OnInitConfigObject, so an override that
        /// skips the base call still leaves it assigned.
        /// </summary>
        public AppConfigObject AppConfigObj
        {
            get { return _appConfigObj; }
        }
        /// <summary>
        /// Identity values are copied first, then OnInitConfigObject and OnInit run in that order.
        /// The result is true in every case, and a hook that throws leaves the earlier fields set.
        /// </summary>
        public bool Init(ICore4Plugin core, AppConfigObject cfgObj, PluginInitArgs args)
        {
            // The subclass's short runtime type name, e.g. "OrderForm" for a class named
            // OrderForm.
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

        protected virtual void OnInit(string data)
        {
 
        }

        protected virtual void OnInitConfigObject(AppConfigObject cfgObj)
        {
            _appConfigObj = cfgObj;
      
        }
        #endregion

        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="sender">发送消息的对象</param>
        /// <param name="content">消息</param>
        /// <param name="noticeType">消息类型</param>
        /// <param name="result"></param>
        public void OnNotify(PluginHandle sender, NoticeContent content, string noticeType, ref NoticeResult result)
        {
            // Matches the type string exactly and case-sensitively. Known types get a typed copy
            // of the caller's Result, Message and ResultObj, which then replaces the caller's
            // reference.
            switch (noticeType)
            {
                case "SysNotice":
                    var sysResult = new SysNoticeResult(result.Result, result.Message, result.ResultObj);
                    // A content object of any other type becomes null, and reading its Key in the
                    // handler then throws.
                    OnProcessSysNotice(sender, content as SysNoticeContent, ref sysResult);
                    result = sysResult;
                    break;
                case "AppNotice":
                    var appResult = new AppNoticeResult(result.Result, result.Message, result.ResultObj);
                    OnProcessAppNotice(sender, content as AppNoticeContent, ref appResult);
                    result = appResult;
                    break;
                default:
                    OnProcessUnknownNotice(sender,content,noticeType,ref result);
                    break;
            }
            

        }

        /// <summary>
        /// Only a missing container and an unknown key set a failure result. The other keys leave
        /// the copied result as it was and may finish their UI work after this returns.
        /// </summary>
        protected void OnProcessSysNotice(PluginHandle sender, SysNoticeContent content, ref SysNoticeResult result)
        {
            switch (content.Key)
            {
                case (int)SysNoticeKey.kShowDialog:
                    // When already on the UI thread both wrappers run inline, so ShowDialog blocks
                    // the notifying caller until the dialog closes. From another thread the work
                    // is queued and OnNotify returns first.
                    BeginInvoke(() =>
                                    {
                                        // Data is an optional owner. When it is a Form, the dialog
                                        // is opened on the owner's thread and parented to it;
                                        // otherwise it is shown with no owner.
                                        var owner = content.Data as Form;
                                        if (owner != null)
                                        {
                                            BeginInvoke(() =>
                                                            {
                                                                // CenterScreen is used in both branches, so the
                                                                // dialog is centred on the screen rather than on the
                                                                // owner.
                                                                StartPosition=FormStartPosition.CenterScreen;
                                                                ShowDialog(owner);
                                                            }, owner);
                                        }
                                        else
                                        {
                                            this.StartPosition = FormStartPosition.CenterScreen;
                                            ShowDialog();
                                        }
                                    });

                    break;
                case (int)SysNoticeKey.kShowInContainer:
                    // Data must be a Control; null or a non-control value is logged as a warning
                    // and returned as a failure.
                    var container4Show = content.Data as Control;
                    if (container4Show == null)
                    {
                        string msg = string.Format("插件[InstanceId:{0},componentId:{1}]接收到了kShowInContainer消息，未找到Container",InstanceId,ComponentId);
                        result = new SysNoticeResult(false, "【WinFormP 】 :: OnProcessSysNotice :: " + msg);
                        Core.Log(LoggerType.kWarning, msg);

                        return;
                    }
                    // The outer call moves to this form's thread, and the inner one moves to the
                    // container's thread, where the container's Controls collection is changed.
                    BeginInvoke(delegate()
                                    {
                                        BeginInvoke(() =>
                                        {
                                            // TopLevel must be false first, because WinForms
                                            // rejects adding a top-level form to another control's
                                            // Controls; the form then fills the container with no
                                            // border.
                                            TopLevel = false;
                                            FormBorderStyle = FormBorderStyle.None;
                                            Dock = DockStyle.Fill;
                                            container4Show.Controls.Add(this);
                                        }, container4Show);
                                    });
                    break;
                case (int)SysNoticeKey.kShow:
                    BeginInvoke((() =>
                    {
                        // Modeless show, centred on the screen.
                        StartPosition = FormStartPosition.CenterScreen;
                        Show();
                    }));
                    break;
                case (int)SysNoticeKey.kHide:
                    BeginInvoke((() =>
                    {
                        // Closes rather than hides. A form opened with Show is disposed by Close,
                        // so a later kShow on it throws ObjectDisposedException. A form opened
                        // with ShowDialog is only hidden.
                        this.Close();
                    }));

                    break;
                case (int)SysNoticeKey.kShowTaskBar:
                    BeginInvoke((() =>
                    {
                        // Show followed by BringToFront puts the form in front of the
                        // application's other windows.
                        Show();
                        BringToFront();
                    }));
                    break;
                case (int)SysNoticeKey.kInit:
                    // Runs on the notifying thread without marshalling.
                    OnInitiailized();
                    break;
                default:
                    // An unhandled key, e.g. 42, yields a failure naming the instance, the
                    // component and 42, and the same text is logged with the WinFormP prefix.
                    string errMsg = string.Format("插件[InstanceId:{0},componentId:{1}]接收到了{2}消息，未找到处理方法。",InstanceId,ComponentId, content.Key);
                    result = new SysNoticeResult(false, errMsg);
                    Core.Log(LoggerType.kWarning, "【WinFormP 】 :: OnProcessSysNotice :: " + errMsg);
                    break;
            }
        }

        /// <summary>
        /// 处理特定于此插件的消息类型,子类请覆盖此方法，来处理自定义的消息
        /// </summary>
        protected virtual void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            // Default for every key: a failure naming the key, e.g. key=7. Subclasses override
            // this to handle their own keys.
            result = new AppNoticeResult(false,string.Format("AppNotice处理程序中未找到处理key={0}的方法.",content.Key));

        }

        /// <summary>
        /// 接收到了未知的消息类型
        /// </summary>
        protected virtual void OnProcessUnknownNotice(PluginHandle sender, NoticeContent content, string noticeType, ref NoticeResult result)
        {
            // Unknown types also get a SysNoticeResult, carrying the type name in its failure
            // message.
            result= new SysNoticeResult(false,string.Format("UnknownNotice中未找到处理方法，noticeType:{0}",noticeType));

        }

        /// <summary>
        /// 插件初始化完毕
        /// </summary>
        protected virtual void OnInitiailized()
        {
 
        }
 


        /// <summary>
        /// Marshals to this form's thread; if that fails the method is run inline instead. A failure
        /// inside the method is logged and the method is not run a second time.
        /// </summary>
        protected void BeginInvoke(MethodInvoker method)
        {
            // Set once the method starts, so a failure inside it is logged, not run again.
            bool started = false;
            MethodInvoker run = () => { started = true; method(); };
            try
            {
                // On the form's thread run executes directly, so an exception from the method is
                // caught with started true and is only logged.
                if (this != null && this.InvokeRequired)
                {
                    // Queued; exceptions raised later on the UI thread are not seen by this catch.
                    base.BeginInvoke(run);
                }
                else
                {
                    run();
                }
            }
            catch (Exception ex)
            {
                this.Core.Log(LoggerType.kWarning, "WinFormAppbase :: BeginInvoke[1]异常,msg:{0}", ex.Message);
                // Reached with started false only when marshalling threw before run began. The
                // method then runs on this thread, and a second exception is not caught.
                if (!started)
                {
                    method();
                }
            }
            

        }
        /// <summary>
        /// A null si, or one that reports no invoke is required, runs the method inline.
        /// </summary>
        protected void BeginInvoke(MethodInvoker method, ISynchronizeInvoke si)
        {
            // Set once the method starts, so a failure inside it is logged, not run again.
            bool started = false;
            MethodInvoker run = () => { started = true; method(); };
            try
            {
                if (si!=null && si.InvokeRequired)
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
                this.Core.Log(LoggerType.kWarning, "WinFormAppbase :: BeginInvoke[2]异常,msg:{0}", ex.Message);
                if (!started)
                {
                    method();
                }
            }


        }
        /// <summary>
        /// Control.Invoke waits for the method and rethrows its exception here, so that failure
        /// arrives with started true and is logged, not retried.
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
                this.Core.Log(LoggerType.kWarning, "WinFormAppbase :: Invoke[1]异常,msg:{0}", ex.Message);
                if (!started)
                {
                    method();
                }
            }


        }
        /// <summary>
        /// Synchronous form of the si overload; a null si runs the method inline.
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
                this.Core.Log(LoggerType.kWarning, "WinFormAppbase :: Invoke[2]异常,msg:{0}", ex.Message);
                if (!started)
                {
                    method();
                }
            }


        }
        #region Members for IPlugin

        /// <summary>
        /// 32 hex digits without hyphens, newly generated for each instance at construction.
        /// </summary>
        private string _guid = Guid.NewGuid().ToString("N");
        private string _instanceId = string.Empty;
        private string _componentId = string.Empty;
        private string _class = string.Empty;
        private string _alias = string.Empty;
        /// <summary>
        /// The same tag value that Startup4WinForm passes to FindPlugin when it looks up its first
        /// plugin.
        /// </summary>
        private int _tag = (int)CompTagEnum.COMP_TAG_WINFORM_PLUGIN;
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

        public  ContainerCollection Containers
        {
            get { return _containers; }
        }

        #endregion
        #region IDisposable 相关代码
        /// <summary>
        /// The containers are disposed only on the explicit dispose path, and Containers is null
        /// afterwards; components is cleared too, so a second Dispose skips this block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                _containers.Dispose();
                _containers = null;
                components.Dispose();
                components = null;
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
            this.Text = @"WinFormPlugin";
        }

        #endregion

    }
}
