/*
 * Test doubles for the three plugin bases and for the core. Each plugin fills its own PluginRecord
 * from the base hooks: the instance id seen in OnInitConfigObject, the data given to OnInit, a
 * signal from OnInitiailized, and the keys of answered app notices. EchoService and TestMainForm
 * keep the latest instance to run OnInit in a static Last and expose the protected Core, which
 * lets tests reach objects made inside Main.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using BrivaTec.Core;
using BrivaTec.Plugins;

namespace BrivaTec.Tests
{
    /// <summary>
    /// What a test plugin saw: identity in OnInitConfigObject, data in OnInit, the startup
    /// broadcast and the keys of the app notices it answered.
    /// </summary>
    public class PluginRecord
    {
        public string IdInConfigHook;
        public string InitData;
        /// <summary>
        /// Manual-reset, so once OnInitiailized sets it, every later wait returns at once.
        /// </summary>
        public readonly ManualResetEvent Initialized = new ManualResetEvent(false);
        public readonly List<int> Keys = new List<int>();

        /// <summary>
        /// Both Answer and Count lock Keys, so concurrent adds and counts don't race. The result
        /// becomes a success carrying this instance's id and the notice's unchanged data, which is
        /// the echo the tests check.
        /// </summary>
        public void Answer(IComponent self, AppNoticeContent content, ref AppNoticeResult result)
        {
            lock (Keys)
            {
                Keys.Add(content.Key);
            }
            result = new AppNoticeResult(true, self.InstanceId, content.Data);
        }

        /// <summary>
        /// Counts answered notices with the given key, for example 2 after two notices with key 4.
        /// </summary>
        public int Count(int key)
        {
            lock (Keys)
            {
                return Keys.FindAll(k => k == key).Count;
            }
        }
    }

    /// <summary>
    /// Service plugin that answers every app notice with its instance id and the notice's data.
    /// </summary>
    public class EchoService : ServicePluginBase
    {
        /// <summary>
        /// Overwritten by each OnInit, so tests capture it before acting and compare afterwards.
        /// </summary>
        public static EchoService Last;
        public readonly PluginRecord Record = new PluginRecord();
        public ICore4Plugin TheCore { get { return Core; } }

        /// <summary>
        /// Recorded before calling the base, so it shows what InstanceId held on entry to the hook.
        /// </summary>
        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            Record.IdInConfigHook = InstanceId;
            base.OnInitConfigObject(cfgObj);
        }

        protected override void OnInit(string data)
        {
            Record.InitData = data;
            Last = this;
        }

        protected override void OnInitiailized()
        {
            Record.Initialized.Set();
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            Record.Answer(this, content, ref result);
        }
    }

    public class TestMainForm : WinFormPluginBase
    {
        public static TestMainForm Last;
        public readonly PluginRecord Record = new PluginRecord();
        public readonly ManualResetEvent ShownEvent = new ManualResetEvent(false);
        public ICore4Plugin TheCore { get { return Core; } }

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            Record.IdInConfigHook = InstanceId;
            base.OnInitConfigObject(cfgObj);
        }

        protected override void OnInit(string data)
        {
            Record.InitData = data;
            Last = this;
        }

        protected override void OnInitiailized()
        {
            Record.Initialized.Set();
        }

        /// <summary>
        /// Set after base.OnShown, so waiters resume only once the base Shown handling has run.
        /// </summary>
        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            ShownEvent.Set();
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            Record.Answer(this, content, ref result);
        }

        /// <summary>
        /// Exposes the protected BeginInvoke so a test can queue work on the form.
        /// </summary>
        public void BeginInvokeOnUiThread(MethodInvoker method)
        {
            BeginInvoke(method);
        }
    }

    public class TestPanel : UserControlPluginBase
    {
        public readonly PluginRecord Record = new PluginRecord();

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            Record.IdInConfigHook = InstanceId;
            base.OnInitConfigObject(cfgObj);
        }

        protected override void OnInit(string data)
        {
            Record.InitData = data;
        }

        protected override void OnInitiailized()
        {
            Record.Initialized.Set();
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            Record.Answer(this, content, ref result);
        }

        /// <summary>
        /// Exposes the protected Invoke so a test can call it from a worker thread.
        /// </summary>
        public void InvokeOnUiThread(MethodInvoker method)
        {
            Invoke(method);
        }
    }

    /// <summary>
    /// A core that answers app notices sent to it.
    /// </summary>
    public class AnsweringCore : CoreBase
    {
        /// <summary>
        /// Answers every app notice sent to the core with success, the name core in the slot where
        /// plugins put their instance id, and the notice's data.
        /// </summary>
        protected override NoticeResult OnProcessingAppNotice(AppNotice appNotice)
        {
            return new AppNoticeResult(true, "core", appNotice.Content.Data);
        }
    }
}
