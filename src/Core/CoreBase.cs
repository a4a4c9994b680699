/*
 * Hosts a plugin application: the constructor sets up the configuration object, the logger, the
 * message box and a NoticeDispatcher, and RunOnThread then reads BrivaTec.xml and builds one
 * runtime manager for utilities and one each for service, winform and control plugins. Notices
 * enter through Notify (queued) or SyncNotify (waits for the result). The dispatcher raises
 * OnHandlingNotice, which routes each notice by PeerType to the core, to one plugin, to a plugin
 * list or to every plugin, and then OnHandledNotice, which hands the result to the notice's
 * callback. The lookup, creation and removal methods choose a manager by component tag, so
 * RunOnThread must have completed before any of them is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using BrivaTec.Core.ComponentModel;
using BrivaTec.Core.Configuration;
using BrivaTec.Core.Dispatcher;
using BrivaTec.Core.Runtime;
using BrivaTec.Widgets.Logger;
using BrivaTec.Widgets.MsgBox;
using BrivaTec.Core.Tools;


namespace BrivaTec.Core
{
    /// <summary>
    /// Derived classes customise the core by overriding the protected virtual factory methods, the
    /// notice handlers, OnRun, OnExit and OnRestart.
    /// </summary>
    public class CoreBase: ICore, ICore4App, ICore4Utility, ICore4PluginHandle, ICore4Plugin, ICore4Component, IDisposable
    {
        /// <summary>
        /// Assigned only by RunOnThread and cleared by Dispose; when it is null, Invoke and
        /// BeginInvoke run the method on the calling thread.
        /// </summary>
        protected Form _syncInvoke;
        private ILogger _logger;
        private NoticeDispatcher _noticeDispatcher;
        /// <summary>
        /// Each manager stays null until OnRun creates it, so the Find, Create, Remove and
        /// Add2TopContainer methods depend on RunOnThread having succeeded first.
        /// </summary>
        private RuntimeMgmt4Plugin _runtime4Winform;
        private RuntimeMgmt4Plugin _runtime4Service;
        private RuntimeMgmt4Plugin _runtime4Control;
        private RuntimeMgmt4Utility _runtime4Utility;
        private AppConfigObject _appConfigObj;
        protected IMessageBox _msgBox;

        /// <summary>
        /// The virtual factories called here run before any derived constructor body, so an
        /// override must not rely on fields that the derived constructor sets.
        /// </summary>
        public CoreBase(int maxThreadCapcity)
        {
            _noticeDispatcher = new NoticeDispatcher(maxThreadCapcity, this);
            _noticeDispatcher.OnHandlingNotice += new HandlingNoticeDelegate(_noticeDispatcher_OnHandlingNotice);
            _noticeDispatcher.OnHandledNotice += new HandledNoticeDelegate(_noticeDispatcher_OnHandledNotice);
            
            // Once the application starts exiting, this handler marks the restart as done, so that
            // OnRestart stops retrying.
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

            // 初始化配置信息
            _appConfigObj = GetAppConfigObject();

            _logger = GetLogger();
            // The logger stays open for the life of the core and is closed in Dispose.
            _logger.Open();

            // RunOnThread has not run yet, so unless an override has set _syncInvoke earlier, the
            // default message box receives null for both arguments.
            _msgBox = GetMessageBox();
        }

        /// <summary>
        /// Runs for each notice the dispatcher processes; OnProcessing always assigns a result,
        /// which is stored in e.Result for the dispatcher to read.
        /// </summary>
        void _noticeDispatcher_OnHandlingNotice(object sender, HandlingNoticeEventArgs e)
        {
            Log(LoggerType.kDebug, "[Core  ] :: 线程【{1}】, 正在处理消息:{0}", e.Notice.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId);
            NoticeResult ret;
            OnProcessing(e.Notice, out ret);

            e.Result = ret;

            Log(LoggerType.kDebug, "[Core  ] :: 线程【{1}】处理完成消息:{0}", e.Notice.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId);
        }
        /// <summary>
        /// Forwards the finished notice and its result to OnProcessed, which calls the notice's
        /// callback.
        /// </summary>
        void _noticeDispatcher_OnHandledNotice(object sender, HandledNoticeEventArgs e)
        {
            OnProcessed(e.Notice, e.Result);
        }

        /// <summary>
        /// Uses a dispatcher thread capacity of 10.
        /// </summary>
        public CoreBase()
            : this(10)
        {
        }

        #region 外部可重载方法

        /// <summary>
        /// Called from the constructor; override it to supply a different configuration object.
        /// </summary>
        protected virtual AppConfigObject GetAppConfigObject()
        {
            return new AppConfigObject();
        }


        protected virtual ILogger GetLogger()
        {
            return new LoggerDefault();
        }

        protected virtual IMessageBox GetMessageBox()
        {
            return new WinFormMessageBox(_syncInvoke, _syncInvoke);
        }
        #endregion

        #region 消息处理部分
        /// <summary>
        /// Routing by PeerType; an unknown value is logged as a warning and gives a failed
        /// SysNoticeResult instead of an exception.
        /// </summary>
        protected void OnProcessing(Notice notice, out NoticeResult result)
        {
            switch (notice.PeerType)
            {
                case (int)NoticeProcessType.kDispatchToAppCore:
                    result = OnDispatchToAppCore(notice);
                    break;
                case (int)NoticeProcessType.kDispatchToPlugin:
                    result = OnDispatchToPlugin(notice);
                    break;
                case (int)NoticeProcessType.kDispatchToPluginList:
                    result = OnDispatchToPluginList(notice);
                    break;
                case (int)NoticeProcessType.kDispatchToBroadcast:
                    result = OnDispatchToBroadcast(notice);
                    break;
                default:
                    string msg = string.Format("未找到PeerType解析部分,PeerType[{0}]", notice.PeerType);
                    Log(LoggerType.kWarning, "[Core  ] :: OnProcessing :: " + msg);
                    result = new SysNoticeResult(false, msg);
                    break;
            }
        }
        /// <summary>
        /// Checks in this order: the receiver is a PluginHandle, it wraps a plugin, and that plugin
        /// is neither disposed nor disposing. Each failed check returns a failed result without
        /// calling the plugin.
        /// </summary>
        protected NoticeResult OnDispatchToPlugin(Notice notice)
        {
            Log(LoggerType.kDebug, "[Core] :: OnDispatchToPlugin :: 线程【{1}】,在处理消息{0}", notice.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId);
            // Starts as success; the plugin may replace it through the ref argument.
            NoticeResult result = new SysNoticeResult(true, "");

            PluginHandle receiverHandle = notice.Reciver as PluginHandle;
            Log(LoggerType.kDebug, "[Core] :: OnDispatchToPlugin :: 线程【{2}】,在处理消息{0},消息接收者是否为空:{1}", notice.ToString(), receiverHandle == null, System.Threading.Thread.CurrentThread.ManagedThreadId);
            if (receiverHandle == null)
            {
                return new SysNoticeResult(false, "消息接收者为空或者指定错误的对象。");
            }
            IPlugin plugin = receiverHandle.Plugin;
            Log(LoggerType.kDebug, "[Core] :: OnDispatchToPlugin :: 线程【{2}】,在处理消息{0},消息接收Plugin是否为空:{1}", notice.ToString(), plugin == null, System.Threading.Thread.CurrentThread.ManagedThreadId);
            if (plugin == null)
            {
                return new SysNoticeResult(false, "消息接收者不是实现了IPlugin接口的对象。");
            }
            Log(LoggerType.kDebug, "[Core] :: OnDispatchToPlugin :: 线程【{2}】,在处理消息{0},消息接收Plugin是否被销毁:{1}", notice.ToString(), plugin.IsDisposed || plugin.Disposing, System.Threading.Thread.CurrentThread.ManagedThreadId);
            if (plugin.IsDisposed || plugin.Disposing)
            {
                Log(LoggerType.kWarning, "[Core  ] :: OnDispatchToPlugin :: 线程【{3}】由于接收者已销毁，丢弃消息。 key:{0},sender:{1},receiver:{2}"
                    , notice.Content.Key, notice.Sender == null ? "NULL" : notice.Sender.ComponentId, plugin.ComponentId, System.Threading.Thread.CurrentThread.ManagedThreadId);
                return new SysNoticeResult(false, "消息接收者已经释放。");
            }

            // A null sender, or a sender whose tag has no handle type, gives a null sender handle
            // to the plugin.
            PluginHandle senderHandle = CreateHandle(notice.Sender);
            Log(LoggerType.kDebug, "[Core] :: OnDispatchToPlugin :: 线程【{2}】,在处理消息{0},已经转发给Plugin:{1}", notice.ToString(), plugin.ComponentId, System.Threading.Thread.CurrentThread.ManagedThreadId);
            plugin.OnNotify(senderHandle, notice.Content, notice.NoticeType, ref result);
            return result;
        }
        /// <summary>
        /// Any receiver that is not a PluginListHandle fails the whole notice. Disposed plugins are
        /// skipped with a warning. Every live plugin receives the same result by ref, so the value
        /// returned is the one left after the last plugin ran, and a plugin that replaces it
        /// overrides what earlier plugins set.
        /// </summary>
        protected NoticeResult OnDispatchToPluginList(Notice notice)
        {
            NoticeResult result = new SysNoticeResult(true, "");
            PluginHandle senderHandle = CreateHandle(notice.Sender);

            PluginListHandle pluginListHandle = notice.Reciver as PluginListHandle;
            if (pluginListHandle == null)
            {
                return new SysNoticeResult(false, "消息指定了对列表发送，但是接收者却不是插件列表句柄。");
            }

            List<IPlugin> pluginList = pluginListHandle.PluginList;
            foreach (IPlugin plugin in pluginList)
            {
                if (plugin.IsDisposed || plugin.Disposing)
                {
                    Log(LoggerType.kWarning, "[Core  ] :: OnDispatchToPluginList :: 由于接收者已销毁，丢弃消息。 key:{0},sender:{1},receiver:{2}"
                        , notice.Content.Key, notice.Sender == null ? "NULL" : notice.Sender.ComponentId, plugin.ComponentId);
                    continue;
                }
                plugin.OnNotify(senderHandle, notice.Content, notice.NoticeType, ref result);
                
            }
            return result;
        }
        /// <summary>
        /// Ignores the notice's receiver and delivers to every winform, service and control plugin
        /// in that order through FindAll; utilities are not included. With no plugins, the initial
        /// success result is returned.
        /// </summary>
        protected NoticeResult OnDispatchToBroadcast(Notice notice)
        {
            NoticeResult result = new SysNoticeResult(true, "");
            PluginHandle senderHandle = CreateHandle(notice.Sender);

            PluginListHandle pluginListHandle = FindAll();
            if (pluginListHandle != null)
            {
                List<IPlugin> pluginList = pluginListHandle.PluginList;
                if (pluginList != null && pluginList.Count > 0)
                {

                    foreach (IPlugin plugin in pluginList)
                    {
                        if (plugin.IsDisposed || plugin.Disposing)
                        {
                            Log(LoggerType.kWarning, "[Core  ] :: OnDispatchToPluginList :: 由于接收者已销毁，丢弃消息。 key:{0},sender:{1},receiver:{2}"
                                , notice.Content.Key, notice.Sender == null ? "NULL" : notice.Sender.ComponentId, plugin.ComponentId);
                            continue;
                        }

                        plugin.OnNotify(senderHandle, notice.Content, notice.NoticeType, ref result);
                    }
                }
            }            

            return result;
        }

        /// <summary>
        /// Chooses the handler by the NoticeType string; types other than the two named ones go to
        /// the overridable unknown-notice handler.
        /// </summary>
        protected NoticeResult OnDispatchToAppCore(Notice notice)
        {
            NoticeResult result;

            switch (notice.NoticeType)
            {
                case "SysNotice":
                    result = OnProcessingSysNotice(notice as SysNotice);
                    break;
                case "AppNotice":
                    result = OnProcessingAppNotice(notice as AppNotice);
                    break;
                default:
                    result = OnProcessingUnknownNotice(notice);
                    break;
            }

            return result;
        }
        /// <summary>
        /// Handles only the restart and exit keys and reports success once OnRestart or OnExit has
        /// returned; other keys are logged and fail.
        /// </summary>
        protected NoticeResult OnProcessingSysNotice(SysNotice sysNotice)
        {
            NoticeResult result;

            int noticeKey = sysNotice.Content.Key;
            switch (noticeKey)
            {
                case (int)SysNoticeKey.kRestart:
                    OnRestart();
                    result = new SysNoticeResult(true);
                    break;
                case (int)SysNoticeKey.kExit:
                    OnExit();
                    result = new SysNoticeResult(true);
                    break;
                default:
                    string msg = string.Format("CoreBase未能处理SysNotice消息,PeerType[{0}],NoticeKey:[{1}]", sysNotice.PeerType, noticeKey);
                    Log(LoggerType.kWarning, "[Core  ] :: OnProcessing :: " + msg);
                    result = new SysNoticeResult(false, msg);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Override to handle AppNotice; the base version always reports failure.
        /// </summary>
        protected virtual NoticeResult OnProcessingAppNotice(AppNotice appNotice)
        {
            return new AppNoticeResult(false, "基类中未实现AppNotice的处理。");
        }
        protected virtual NoticeResult OnProcessingUnknownNotice(Notice notice)
        {
            return new SysNoticeResult(false, string.Format("基类中未实现类型为{0}的消息。", notice.NoticeType));
        }

        /// <summary>
        /// Retries Application.Exit every 300 ms until it returns without throwing; after that,
        /// _isExit makes later calls return without doing anything.
        /// </summary>
        protected virtual void OnExit()
        {
            Log(LoggerType.kInfomation, "[Core  ] :: OnExit :: 通知了Exit。");
            while (!_isExit)
            {
                try
                {
                    Application.Exit();
                    _isExit = true;
                    Log(LoggerType.kInfomation, "[Core  ] :: OnExit :: Exit成功。");
                }
                catch
                {
                    Log(LoggerType.kInfomation, "[Core  ] :: OnExit :: Exit失败，继续尝试。");
                    System.Threading.Thread.Sleep(300);
                }
            }
        }
        /// <summary>
        /// The unlocked check lets repeated requests return quickly. The lock on the static
        /// _restartRoot serialises concurrent requests, and the loop re-checks _isRestart, so a
        /// thread that was waiting leaves once another thread has succeeded or ApplicationExit has
        /// fired.
        /// </summary>
        protected virtual void OnRestart()
        {
            Log(LoggerType.kInfomation, "[Core  ] :: OnRestart :: 通知了Restart。");
            if (_isRestart)
            {
                return;
            }
            lock (_restartRoot)
            {

                while (!_isRestart)
                {
                    try
                    {
                        Log(LoggerType.kInfomation, "[Core  ] :: OnRestart :: 开始执行Restart。");
                        Application.Restart();
                        _isRestart = true;
                        Log(LoggerType.kInfomation, "[Core  ] :: OnRestart :: 执行Restart成功。");
                    }
                    catch (Exception ex)
                    {
                        Log(LoggerType.kInfomation, "[Core  ] :: OnRestart :: 执行Restart失败，继续尝试。msg:{0}", ex.Message);
                        System.Threading.Thread.Sleep(300);
                    }
                }

            }
        }
        /// <summary>
        /// Sets only _isRestart, so a pending or later restart stops retrying, while OnExit can
        /// still run.
        /// </summary>
        void Application_ApplicationExit(object sender, EventArgs e)
        {
            _isRestart = true;
        }
        /// <summary>
        /// Called after every processed notice; a notice without a callback ends here, otherwise
        /// the callback receives the same result that the handlers produced.
        /// </summary>
        protected virtual void OnProcessed(Notice notice, NoticeResult result)
        {
            Log(LoggerType.kDebug, "[Core  ] :: OnProcessed ==>线程【{2}】处理消息结束，noticeKey:{0},hasCallback:{1}", notice.Content.Key, notice.NotifyCallback != null, System.Threading.Thread.CurrentThread.ManagedThreadId);
            if (notice.NotifyCallback != null)
            {
                notice.NotifyCallback.Invoke(result);                
            }
        } 
        #endregion

        public void ResetCore()
        {
            _noticeDispatcher.Reset();
        }

        /// <summary>
        /// Stores the invoker before OnRun so that the managers and message routing see it. Returns
        /// true on success; anything OnRun throws reaches the caller.
        /// </summary>
        public bool RunOnThread(CoreRunArgs args = null)
        {
            _syncInvoke = args == null ? null : args.SyncInvoker;
            if (_syncInvoke != null)
            {
                // The handler only logs; _syncInvoke keeps pointing at the disposed form.
                _syncInvoke.Disposed += new EventHandler(_syncInvoke_Disposed);
            }
            OnRun(args);
            return true;
        }

        void _syncInvoke_Disposed(object sender, EventArgs e)
        {
            Log(LoggerType.kInfomation, "Startup4WinForm释放了。");
        }

        /// <summary>
        /// Requires BrivaTec.xml next to the executable. Managers are created in a fixed order
        /// (utility, service, winform, control), and the startup-completed broadcast is queued only
        /// after all of them are initialised.
        /// </summary>
        protected virtual void OnRun(CoreRunArgs args = null)
        {
            // Resolved against the application base directory, not the current working directory.
            string configPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrivaTec.xml");
            if (!System.IO.File.Exists(configPath))
            {
                throw new System.IO.FileNotFoundException(string.Format("未找到文件：{0}", configPath));
            }
            try
            {
                BrivaTecModel brivaTecRootModel = BrivaTecXmlParser.ParseBrivaTecXml(configPath);

                // utility配置项解析
                this._runtime4Utility = new RuntimeMgmt4Utility(this, this._syncInvoke, _appConfigObj, (int)PlugingTypeEnum.kUtility);
                // The utility manager receives UtilityModels, while the three plugin managers
                // share PluginModels, each with its own tag. The order utility, service, winform,
                // control decides which managers already exist while each Init runs.
                this._runtime4Utility.Init(brivaTecRootModel.UtilityModels);

                // 创建service组件
                this._runtime4Service = new RuntimeMgmt4Plugin(this, this._syncInvoke, _appConfigObj, (int)PlugingTypeEnum.kService);
                this._runtime4Service.Init(brivaTecRootModel.PluginModels);

                // 创建主窗体组件
                this._runtime4Winform = new RuntimeMgmt4Plugin(this, this._syncInvoke, _appConfigObj, (int)PlugingTypeEnum.kWinFormControl);
                this._runtime4Winform.Init(brivaTecRootModel.PluginModels);

                // 创建控件
                this._runtime4Control = new RuntimeMgmt4Plugin(this, this._syncInvoke, _appConfigObj, (int)PlugingTypeEnum.kControl);
                this._runtime4Control.Init(brivaTecRootModel.PluginModels);


                // Queued through Notify rather than processed inline; the null receiver does not
                // matter because broadcasts use FindAll.
                this.Notify(new SysNotice((int)NoticePriority.Highest, (int)NoticeProcessType.kDispatchToBroadcast
                    , null, null, new SysNoticeContent((int)SysNoticeKey.kStartupCompleted
                    , "插件已经初始化完成", null)));

            }
            catch (Exception ex)
            {
                Log(LoggerType.kError, "[Core  ] :: Core启动时出错，ExceptionType:{0},Msg:{1},Trace:{2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                // Rethrown unchanged after logging; managers created before the failure stay
                // assigned and are released by Dispose.
                throw;
            }
        }
        
        /// <summary>
        /// Virtual so that subclasses can redirect logging; msg uses {0}-style placeholders filled
        /// from args.
        /// </summary>
        public virtual bool Log(LoggerType ntype, string msg, params object[] args)
        {
            return _logger.Log(ntype, msg, args);
        }
        /// <summary>
        /// Overwrites notice.NotifyCallback with the argument, null included, so a callback already
        /// set on the notice is dropped when none is passed. Returns true once the notice is
        /// queued, and false, after logging, if queuing throws.
        /// </summary>
        public bool Notify(Notice notice, NoticeAsyncCallback callback = null)
        {
            try
            {
                Log(LoggerType.kDebug, "[Core  ] :: Notify ==>开始处理消息:{0}", notice.Content.Key);
                notice.NotifyCallback = callback;
                _noticeDispatcher.AddTask(notice);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(LoggerType.kError, "[Core  ] :: Notify :: 失败；notice:{0},msg:{1},trace:{2}", notice.ToString(), ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Waits for the result through the dispatcher's synchronous path. Exceptions inside the
        /// try become a failed AppNoticeResult carrying the exception message.
        /// </summary>
        public NoticeResult SyncNotify(Notice notice)
        {
            Log(LoggerType.kDebug, "[Core  ] :: SyncNotify ==>线程：【{1}】，开始处理消息:{0}", notice.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId);
            NoticeResult retObj;
            try
            {
                OnSyncNotify(notice, out retObj);
                Log(LoggerType.kDebug, "[Core  ] :: SyncNotify ==>线程：【{1}】，结束处理消息:{0}", notice.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
            catch (Exception ex)
            {
                Log(LoggerType.kDebug, "[Core  ] :: SyncNotify ==>线程：【{1}】，处理消息出错，出错:{0},errmsg:{2}", notice.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId,ex.Message);
                retObj = new AppNoticeResult(false, ex.Message);
            }


            return retObj;
        }

        private delegate bool NotifyDelegate(Notice notice, out NoticeResult ret);
        /// <summary>
        /// SyncNotify ignores the returned bool and uses ret, which holds a failed SysNoticeResult
        /// when the dispatcher throws.
        /// </summary>
        private bool OnSyncNotify(Notice notice, out NoticeResult ret)
        {
            try
            {
                ret = _noticeDispatcher.SyncAddTask(notice);
                return true;
            }
            catch (Exception ex)
            {
                ret = new SysNoticeResult(false, ex.Message);
                _logger.Log(LoggerType.kError, "[Core  ] :: OnSyncNotify :: 失败；notice:{0},msg:{1},trace:{2}", notice.ToString(), ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Runs the same restart logic as the kRestart notice, but at once on the caller's thread.
        /// </summary>
        public void RestartApplication()
        {
            OnRestart();
        }
        /// <summary>
        /// Runs the exit loop at once on the caller's thread, without going through the dispatcher.
        /// </summary>
        public void ExitApplication()
        {
            OnExit();
        }        
        #region 外部可访问接口
        /// <summary>
        /// Returns the first match when several utilities share the component id; no match gives
        /// null and an informational log entry.
        /// </summary>
        public IUtility FindUtility(string componentId)
        {
            List<IUtility> utilityList = _runtime4Utility.FindUtilities(componentId);
            if (utilityList != null && utilityList.Count > 0)
            {
                return utilityList[0];
            }
            _logger.Log(LoggerType.kInfomation, "[Core  ] :: FindUtility :: 查找组件[componetId:{0}]失败", componentId);
            return null;
        }
        /// <summary>
        /// Failures are logged and give null instead of an exception.
        /// </summary>
        public IUtility CreateUtility(string componentId, string instanceAlias, Object userObject = null, string data = null)
        {
            IUtility instance = null;
            try
            {
                instance = _runtime4Utility.CreateUtility(componentId, instanceAlias, userObject, data);
            }
            catch (Exception ex)
            {
                _logger.Log(LoggerType.kError, "[Core  ] :: CreateUtility :: 创建插件[CompId:{0},Alias:{1}]失败，msg：{2}", componentId, instanceAlias, ex.Message);
            }
            return instance;
        }

        /// <summary>
        /// Only the winform, service and control tags select a manager; a utility or unknown tag
        /// leaves plugin null, which becomes an exception so the failure is logged. Every failure
        /// returns null. The handle type follows plugin.Tag, not componentTag.
        /// </summary>
        public PluginHandle CreatePlugin(int componentTag, string componentId, string instanceAlias, Object userObject = null, string data = null)
        {
            PluginHandle retPlugin = null;
            IPlugin plugin = null;
            try
            {
                switch (componentTag)
                {
                    case (int)PlugingTypeEnum.kWinFormControl:
                        plugin = _runtime4Winform.CreatePlugin(componentId, instanceAlias, userObject, data);
                        break;
                    case (int)PlugingTypeEnum.kService:
                        plugin = _runtime4Service.CreatePlugin(componentId, instanceAlias, userObject, data);
                        break;
                    case (int)PlugingTypeEnum.kControl:
                        plugin = _runtime4Control.CreatePlugin(componentId, instanceAlias, userObject, data);
                        break;
                    default:
                        plugin = null;
                        break;
                }
                if (plugin == null)
                {
                    throw new InvalidCastException("创建出的Plugin实例为空。");
                }
                retPlugin = CreateHandle(plugin);
            }
            catch (Exception ex)
            {
                string trace = string.Empty;
                string errMsg = string.Empty;
                errMsg = ExceptionParser.ParseException(ex, out trace);
                _logger.Log(LoggerType.kError, "[Core  ]:: CreatePlugin :: 创建Plugin[tag:{0},compId：{1},alias:{2}]失败，msg:{3},trace{4}", componentTag, componentId, instanceAlias, errMsg, trace);
            }
            return retPlugin;
        }
        /// <summary>
        /// An unknown tag or an unmatched instance id gives null, because CreateHandle returns null
        /// for a null plugin.
        /// </summary>
        public PluginHandle FindPlugin(string instanceId, int componentTag)
        {            
            IPlugin plugin = null;
            switch (componentTag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    plugin = _runtime4Winform.FindPlugin(instanceId);
                    break;
                case (int)PlugingTypeEnum.kService:
                    plugin = _runtime4Service.FindPlugin(instanceId);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    plugin = _runtime4Control.FindPlugin(instanceId);
                    break;
            }
            return CreateHandle(plugin);
        }
        public PluginHandle FindPlugin(string componentId, string instanceAlias, int componentTag)
        {
            IPlugin plugin = null;
            switch (componentTag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    plugin = _runtime4Winform.FindPlugin(componentId, instanceAlias);
                    break;
                case (int)PlugingTypeEnum.kService:
                    plugin = _runtime4Service.FindPlugin(componentId, instanceAlias);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    plugin = _runtime4Control.FindPlugin(componentId, instanceAlias);
                    break;
            }
            return CreateHandle(plugin);
        }
        /// <summary>
        /// The list handle type follows componentTag; no match, an empty list or an unknown tag
        /// gives null.
        /// </summary>
        public PluginListHandle FindPlugins(string componentId, int componentTag)
        {
            List<IPlugin> plugins = null;
            switch (componentTag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    plugins = _runtime4Winform.FindPlugins(componentId);
                    break;
                case (int)PlugingTypeEnum.kService:
                    plugins = _runtime4Service.FindPlugins(componentId);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    plugins = _runtime4Control.FindPlugins(componentId);
                    break;
            }
            return CreateHandle(componentTag, plugins);
        }
        /// <summary>
        /// Matches plugins by the user object they were created with; the result rules are the same
        /// as for the componentId overload.
        /// </summary>
        public PluginListHandle FindPlugins(object userObject, int componentTag)
        {
            List<IPlugin> plugins = null;
            switch (componentTag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    plugins = _runtime4Winform.FindPluginsByUserObj(userObject);
                    break;
                case (int)PlugingTypeEnum.kService:
                    plugins = _runtime4Service.FindPluginsByUserObj(userObject);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    plugins = _runtime4Control.FindPluginsByUserObj(userObject);
                    break;
            }
            return CreateHandle(componentTag, plugins);
        }
        /// <summary>
        /// Returns null for an unknown tag or when the manager holds no plugins.
        /// </summary>
        public PluginListHandle FindAll(int componentTag)
        {
            List<IPlugin> plugins = null;
            switch (componentTag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    plugins = _runtime4Winform.FindAll();
                    break;
                case (int)PlugingTypeEnum.kService:
                    plugins = _runtime4Service.FindAll();
                    break;
                case (int)PlugingTypeEnum.kControl:
                    plugins = _runtime4Control.FindAll();
                    break;
            }
            return CreateHandle(componentTag, plugins);
        }

        /// <summary>
        /// Unlike the tagged overload, always returns a plain PluginListHandle, which may be empty,
        /// with winform, then service, then control plugins; utilities are left out.
        /// </summary>
        public PluginListHandle FindAll()
        {
            List<IPlugin> allPlugins = new List<IPlugin>();

            List<IPlugin> winformPlugins = _runtime4Winform.FindAll();
            List<IPlugin> servicePlugins = _runtime4Service.FindAll();
            List<IPlugin> controlPlugins = _runtime4Control.FindAll();

            if (winformPlugins != null)
            {
                allPlugins.AddRange(winformPlugins);
            }
            if (servicePlugins != null)
            {
                allPlugins.AddRange(servicePlugins);
            }
            if (controlPlugins != null)
            {
                allPlugins.AddRange(controlPlugins);
            }
            return new PluginListHandle(this, allPlugins);
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// The wrapper class is chosen by plugin.Tag; a null plugin, or a utility or unknown tag,
        /// gives null.
        /// </summary>
        private PluginHandle CreateHandle(IPlugin plugin)
        {
            PluginHandle handle = null;
            
            if (plugin == null)
            {
                return null;
            }

            switch (plugin.Tag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    handle = new PluginHandle4WinForm(this, plugin);
                    break;
                case (int)PlugingTypeEnum.kService:
                    handle = new PluginHandle4Service(this, plugin);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    handle = new PluginHandle4Control(this, plugin);
                    break;
                default:    // 都没有对应的类型，还返回空
                    handle = null;
                    break;
            }
            return handle;
        }
        /// <summary>
        /// Returns null for a null or empty list, so callers of FindPlugins and FindAll(tag) must
        /// test for null rather than for Count == 0.
        /// </summary>
        private PluginListHandle CreateHandle(int componentTag, List<IPlugin> plugins)
        {
            PluginListHandle handle = null;

            if (plugins == null || plugins.Count == 0)
            {
                return null;
            }

            switch (componentTag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    handle = new PluginListHandle4WinForm(this, plugins);
                    break;
                case (int)PlugingTypeEnum.kService:
                    handle = new PluginListHandle4Service(this, plugins);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    handle = new PluginListHandle4Control(this, plugins);
                    break;
                default:    // 都没有对应的类型，还返回空
                    handle = null;
                    break;
            }
            return handle;
        }

        #region 工具类相关接口
        /// <summary>
        /// Unknown tags are ignored without notice.
        /// </summary>
        public void RemoveComponent(IComponent comp)
        {
            // Unlike RemovePlugin, this also removes utilities.
            int componentTag = comp.Tag;
            switch (componentTag)
            {
                case (int)PlugingTypeEnum.kService:
                    this._runtime4Service.Remove(comp);
                    break;
                case (int)PlugingTypeEnum.kWinFormControl:
                    Log(LoggerType.kDebug, "【RemoveComponent】【{0}|{1}】==>[Core] :: pluginInstance:{0},guid:{1}", comp.InstanceId, comp.GUID);
                    this._runtime4Winform.Remove(comp);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    this._runtime4Control.Remove(comp);
                    break;
                case (int)PlugingTypeEnum.kUtility:
                    this._runtime4Utility.Remove(comp);
                    break;
            }

        }
        /// <summary>
        /// Exposes the same form as the marshalling target; it is null before RunOnThread, when no
        /// invoker was passed, and after Dispose.
        /// </summary>
        public ISynchronizeInvoke SyncInvoke
        {
            get { return _syncInvoke; }
        }
       
        #endregion
        /// <summary>
        /// Covers the three plugin tags only; utilities must go through RemoveComponent.
        /// </summary>
        public void RemovePlugin(IPlugin plugin)
        {
            int componentTag = plugin.Tag;
            switch (componentTag)
            {
                
                case (int)PlugingTypeEnum.kService:
                    this._runtime4Service.Remove(plugin);
                    break;
                case (int)PlugingTypeEnum.kWinFormControl:
                    this._runtime4Winform.Remove(plugin);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    this._runtime4Control.Remove(plugin);
                    break;
            }
        }
        
        #region 唯一对Container进行操作的入口
        /// <summary>
        /// Sends the plugin to its own manager's top container by tag; plugins with other tags are
        /// ignored.
        /// </summary>
        public void Add2TopContainer(IPlugin plugin)
        {
            switch (plugin.Tag)
            {
                case (int)PlugingTypeEnum.kWinFormControl:
                    this._runtime4Winform.Add2TopContainer(plugin);
                    break;
                case (int)PlugingTypeEnum.kService:
                    this._runtime4Service.Add2TopContainer(plugin);
                    break;
                case (int)PlugingTypeEnum.kControl:
                    this._runtime4Control.Add2TopContainer(plugin);
                    break;
            }
        }
        #endregion
        #endregion



        #region ICore(4Plugin) 成员

        /// <summary>
        /// Reads the field once into a local so that the test and the call use the same invoker
        /// even if Dispose clears it meanwhile. Runs inline when no marshalling is needed, so
        /// callers cannot count on it being asynchronous.
        /// </summary>
        protected void BeginInvoke(MethodInvoker method)
        {
            ISynchronizeInvoke currentInvoker = this._syncInvoke;
            if (currentInvoker == null || !currentInvoker.InvokeRequired)
            {
                method.Invoke();
            }
            else
            {
                currentInvoker.BeginInvoke(method, null);
            }
        }
        /// <summary>
        /// Marshals and blocks until the UI thread has run the method; without an invoker, or on
        /// the UI thread already, it runs inline.
        /// </summary>
        protected void Invoke(MethodInvoker method)
        {
            ISynchronizeInvoke currentInvoker = this._syncInvoke;
            if (currentInvoker == null || !currentInvoker.InvokeRequired)
            {
                method.Invoke();
            }
            else
            {
                currentInvoker.Invoke(method, null);
            }
        }

        #endregion
        #region IDispose 成员
        /// <summary>
        /// Static, so restarts are serialised across all CoreBase instances in the process.
        /// </summary>
        private static object _restartRoot = new object();
        bool _disposing;
        public bool Disposing
        {
            get { return _disposing; }
        }
        bool _isDisposed;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        
        /// <summary>
        /// Once true, these make OnExit and OnRestart return without acting; nothing in the class
        /// resets them.
        /// </summary>
        protected bool _isExit = false;
        protected bool _isRestart = false;
        /// <summary>
        /// The first call with disposing true closes the logger, disposes the managers and then the
        /// dispatcher, and clears the references. Later calls skip all of that and only set
        /// _isDisposed again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    _logger.Close();
                    // The managers are null when OnRun failed or never ran.
                    this._runtime4Service?.Dispose();
                    this._runtime4Winform?.Dispose();
                    this._runtime4Utility?.Dispose();
                    this._runtime4Control?.Dispose();
                    this._noticeDispatcher.Dispose();

                    this._runtime4Service = null;
                    this._runtime4Winform = null;
                    this._runtime4Utility = null;
                    this._runtime4Control = null;
                    this._noticeDispatcher = null;
                    this._syncInvoke = null;
                    this._appConfigObj = null;
                }
            }
            this._isDisposed = true;
        }

        /// <summary>
        /// Sets Disposing before the release work starts; it stays true afterwards.
        /// </summary>
        public void Dispose()
        {
            _disposing = true;
            this.Dispose(this.Disposing);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
