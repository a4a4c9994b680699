/*
 * Exercises the plugin base classes through a core started by Helpers.StartCore. Plugins made with
 * CreatePlugin are checked for the identity and init data they received, and plugins from the
 * startup config are sent notices through Send, which calls OnNotify directly with a null sender.
 * The UI-thread test takes a log mark first and reads only the lines logged after it.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BrivaTec.Core;
using BrivaTec.Plugins;
using BrivaTec.Utilities;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// What the plugin and utility bases do with Init and OnNotify.
    /// </summary>
    public class PluginBaseTests
    {
        /// <summary>
        /// Seeds the result with a successful SysNoticeResult, so a plugin that leaves it alone
        /// reads as success. OnNotify can swap the instance through ref, which is why tests check
        /// the returned object's type.
        /// </summary>
        private static NoticeResult Send(IPlugin plugin, NoticeContent content, string noticeType)
        {
            NoticeResult result = new SysNoticeResult(true, "");
            plugin.OnNotify(null, content, noticeType, ref result);
            return result;
        }

        [Fact]
        public void InitCopiesIdentityBeforeTheHooks()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                // CreatePlugin takes the tag, component id, alias, user object and init data here;
                // the asserts map "m2" to AliasInstance, "uo" to UserObject and "d" to InitData.
                TestPanel panel = Helpers.Plugin<TestPanel>(core.CreatePlugin((int)PlugingTypeEnum.kControl, "Panel", "p2", "uo", "d"));
                TestMainForm form = Helpers.Plugin<TestMainForm>(core.CreatePlugin((int)PlugingTypeEnum.kWinFormControl, "MainForm", "m2", "uo", "d"));
                EchoService echo = Helpers.Plugin<EchoService>(core.CreatePlugin((int)PlugingTypeEnum.kService, "Echo", "e2", "uo", "d"));
                IUtility tool = core.FindUtility("Tool");

                // IdInConfigHook is taken inside OnInitConfigObject, so the id is already set when
                // that hook runs. Each suffix is _1 because startup already made the _0 instance.
                Assert.Equal(new[] { "Panel_1", "MainForm_1", "Echo_1" }, new[] { panel.Record.IdInConfigHook, form.Record.IdInConfigHook, echo.Record.IdInConfigHook });
                Assert.Equal(new[] { "d", "d", "d" }, new[] { panel.Record.InitData, form.Record.InitData, echo.Record.InitData });
                Assert.Equal(new object[] { "uo", "m2", "TestMainForm" }, new object[] { panel.UserObject, form.AliasInstance, form.ClassName });
                // This is the config's own utility, hence Tool_0 and alias tool; Tag carries the
                // kUtility value.
                Assert.Equal(new object[] { "Tool_0", "tool", "UtilityBase", (int)PlugingTypeEnum.kUtility }, new object[] { tool.InstanceId, tool.AliasInstance, tool.ClassName, tool.Tag });
                Assert.Same(core, echo.TheCore);
            }
        }

        [Fact]
        public void OnNotifyRoutesByNoticeTypeAndKey()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                IPlugin[] plugins =
                {
                    core.FindPlugin("Echo", "echo", (int)PlugingTypeEnum.kService).Plugin,
                    core.FindPlugin("MainForm", "main", (int)PlugingTypeEnum.kWinFormControl).Plugin,
                    core.FindPlugin("Panel", "panel", (int)PlugingTypeEnum.kControl).Plugin
                };
                foreach (IPlugin plugin in plugins)
                {
                    // Four cases per plugin: an app notice echoed by PluginRecord.Answer, the
                    // kInit key, key 99 with no handler, and a notice type no base recognises.
                    NoticeResult app = Send(plugin, new AppNoticeContent(4, "x"), AppNotice.NOTICE_TYPE);
                    NoticeResult init = Send(plugin, new SysNoticeContent((int)SysNoticeKey.kInit, null), SysNotice.NOTICE_TYPE);
                    NoticeResult unknownKey = Send(plugin, new SysNoticeContent(99, null), SysNotice.NOTICE_TYPE);
                    NoticeResult unknownType = Send(plugin, new AppNoticeContent(4, "x"), "Other");

                    Assert.True(app.Result);
                    Assert.Equal("x", app.ResultObj);
                    Assert.IsType<AppNoticeResult>(app);
                    Assert.True(init.Result);
                    Assert.False(unknownKey.Result);
                    Assert.False(unknownType.Result);
                    Assert.Contains("Other", unknownType.Message);
                }
                // A bare ServicePluginBase without an OnProcessAppNotice override answers false,
                // unlike the overriding test plugins above.
                Assert.False(Send(new ServicePluginBase(), new AppNoticeContent(4, "x"), AppNotice.NOTICE_TYPE).Result);
            }
        }

        [Fact]
        public void ShowInContainerNeedsAControl()
        {
            using (CoreBase core = Helpers.StartCore())
            using (Form host = new Form())
            {
                IPlugin form = core.FindPlugin("MainForm", "main", (int)PlugingTypeEnum.kWinFormControl).Plugin;
                IPlugin panel = core.FindPlugin("Panel", "panel", (int)PlugingTypeEnum.kControl).Plugin;

                // kShowInContainer carries the container as its data. A string is refused and a
                // Form is accepted.
                Assert.False(Send(form, new SysNoticeContent((int)SysNoticeKey.kShowInContainer, "no control"), SysNotice.NOTICE_TYPE).Result);
                Assert.False(Send(panel, new SysNoticeContent((int)SysNoticeKey.kShowInContainer, "no control"), SysNotice.NOTICE_TYPE).Result);
                Assert.True(Send(form, new SysNoticeContent((int)SysNoticeKey.kShowInContainer, host), SysNotice.NOTICE_TYPE).Result);
                Assert.True(Send(panel, new SysNoticeContent((int)SysNoticeKey.kShowInContainer, host), SysNotice.NOTICE_TYPE).Result);
                Assert.Equal(2, host.Controls.Count);
                // WinForms will not add a top-level Form to another control, so the form plugin
                // must stop being top-level.
                Assert.False(((Form)form).TopLevel);
            }
        }

        [Fact]
        public void WorkThatThrowsOnTheUiThreadIsLoggedAndRunsOnce()
        {
            using (CoreBase core = Helpers.StartCore())
            using (Form host = new Form())
            {
                long mark = Helpers.LogMark();
                TestPanel panel = Helpers.Plugin<TestPanel>(core.FindPlugin("Panel", "panel", (int)PlugingTypeEnum.kControl));
                TestMainForm form = Helpers.Plugin<TestMainForm>(core.CreatePlugin((int)PlugingTypeEnum.kWinFormControl, "MainForm", "m2"));
                int formRuns = 0;

                Assert.True(Send(panel, new SysNoticeContent((int)SysNoticeKey.kShowDialog, null), SysNotice.NOTICE_TYPE).Result);
                // The form has not been shown, yet formRuns is 1 as soon as BeginInvoke returns,
                // so the delegate ran at once. Its exception was logged rather than rethrown, or
                // the test would stop here.
                form.BeginInvokeOnUiThread(() =>
                {
                    formRuns++;
                    throw new InvalidOperationException("form");
                });
                Assert.Equal(1, formRuns);
                // A second Dispose must not throw.
                form.Dispose();
                form.Dispose();

                host.Controls.Add(panel);
                // Showing the host creates the panel's handle, so Invoke from the worker marshals
                // onto this thread.
                host.Show();
                int runs = 0;
                bool offUiThread = false;
                Thread worker = new Thread(() =>
                {
                    try
                    {
                        panel.InvokeOnUiThread(() =>
                        {
                            runs++;
                            // This stays false only if the delegate ran on the UI thread.
                            offUiThread |= panel.InvokeRequired;
                            throw new InvalidOperationException("ui");
                        });
                    }
                    catch (InvalidOperationException)
                    {
                    }
                });
                worker.Start();
                // Control.Invoke waits for this thread to process the message. A bare Join would
                // deadlock, so messages are pumped between short joins.
                while (!worker.Join(20))
                {
                    Application.DoEvents();
                }

                Assert.Equal(1, runs);
                Assert.False(offUiThread);
                string log = Helpers.LogSince(mark);
                // Each failure must be logged exactly once.
                Assert.Single(Regex.Matches(log, "ControlP :: BeginInvoke\\[1\\]异常"));
                Assert.Single(Regex.Matches(log, "WinFormAppbase :: BeginInvoke\\[1\\]异常"));
                Assert.Single(Regex.Matches(log, "ControlP :: Invoke\\[1\\]异常"));
            }
        }
    }
}
