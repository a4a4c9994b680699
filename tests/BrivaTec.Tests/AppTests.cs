/*
 * Drives the real entry point and core through three scenarios. An exit notice ends Main's message
 * loop and is logged once, while later exit and restart calls log only the restart request. Log
 * lines carry time, level and text only until the core is disposed. The message box is shown on
 * its owner's UI thread and returns the button that closed it. Tests share the one BrivaTec.log,
 * so each test reads only the bytes written after its own mark.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BrivaTec.Core;
using BrivaTec.Widgets.MsgBox;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// Restart and exit, the log and the message box.
    /// </summary>
    public class AppTests
    {
        [Fact]
        public void ExitRunsOnceAndNoRestartFollowsTheExit()
        {
            // The log offset is taken before anything runs, so LogSince returns only this test's
            // lines.
            long mark = Helpers.LogMark();
            TestMainForm before = TestMainForm.Last;
            Thread thread = Helpers.RunMain("MainForm", "main");
            // A new TestMainForm.Last shows that Main created the MainForm plugin named by the
            // arguments. Waiting for Shown makes sure its message loop is running before the test
            // invokes on it.
            Assert.True(Helpers.WaitUntil(() => TestMainForm.Last != before));
            Assert.True(TestMainForm.Last.ShownEvent.WaitOne(15000));
            CoreBase core = (CoreBase)TestMainForm.Last.TheCore;
            // In a WinForm run, the core's SyncInvoke is the startup form, so invoking on it runs
            // the notice on the thread that owns Application.Run.
            Form startup = (Form)core.SyncInvoke;
            bool exited = false;
            EventHandler onExit = (s, e) => exited = true;
            Application.ApplicationExit += onExit;
            NoticeResult result = null;

            startup.Invoke(new MethodInvoker(() => result = core.SyncNotify(new SysNotice(4, (int)NoticeProcessType.kDispatchToAppCore, null, null, new SysNoticeContent((int)SysNoticeKey.kExit, null)))));
            // Main's thread ending proves that Application.Run returned after the exit notice.
            Assert.True(thread.Join(15000));
            Application.ApplicationExit -= onExit;
            Assert.True(result.Result);
            Assert.True(exited);
            // Exit and restart are called again after the exit. The log checks below expect
            // exactly one exit success line, a restart-notified line, and no restart-started line.
            core.ExitApplication();
            core.RestartApplication();

            string log = Helpers.LogSince(mark);
            Assert.Single(Regex.Matches(log, "Exit成功。"));
            Assert.Contains("通知了Restart。", log);
            Assert.DoesNotContain("开始执行Restart。", log);
        }

        [Fact]
        public void LogLinesCarryTimeLevelAndTextUntilClose()
        {
            // A fresh token keeps this test's lines apart from those of other tests writing the
            // same file.
            string token = Guid.NewGuid().ToString("N");
            long mark = Helpers.LogMark();
            CoreBase core = Helpers.StartCore();
            // With arguments the text is formatted, so the expected line ends with the token and
            // 7.
            Assert.True(core.Log(LoggerType.kWarning, "warn {0} {1}", token, 7));
            // With no arguments, string.Format is skipped and the literal {0} is written as is.
            Assert.True(core.Log(LoggerType.kError, "plain {0} " + token));
            // Disposing the core closes its logger, after which Log returns false and writes
            // nothing.
            core.Dispose();
            Assert.False(core.Log(LoggerType.kError, "after close " + token));

            string log = Helpers.LogSince(mark);
            // Matches the line layout written by LoggerDefault: millisecond timestamp, level name
            // in brackets, then the text.
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[kWarning\] warn " + token + " 7", log);
            Assert.Contains("[kError] plain {0} " + token, log);
            Assert.DoesNotContain("close " + token, log);
        }

        [Fact]
        public void MessageBoxOpensOnTheInvokersThreadAndReturnsItsResult()
        {
            Form owner = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // The owner form runs its own message loop on a separate STA thread, as a real UI
            // thread would.
            Thread ui = new Thread(() =>
            {
                owner = new Form();
                owner.Shown += (s, e) => shown.Set();
                Application.Run(owner);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waiting for Shown ensures the owner's handle exists, so Invoke and the box's owner
            // both work.
            Assert.True(shown.WaitOne(15000));
            Form box = null;
            bool onUiThread = false;
            owner.Invoke(new MethodInvoker(() =>
            {
                // This WinForms timer is created on the UI thread, so it keeps ticking inside the
                // modal box's loop. It finds the box by caption, records its thread, and closes it
                // with Abort.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open.Text == "caption" && open.Visible)
                        {
                            timer.Dispose();
                            box = open;
                            onUiThread = !open.InvokeRequired;
                            open.DialogResult = DialogResult.Abort;
                            return;
                        }
                    }
                };
                timer.Start();
            }));

            // Called from the test thread, so InvokeRequired is true and Show runs the box on the
            // owner's thread. The form serves as both owner window and invoker.
            DialogResult result = new WinFormMessageBox(owner, owner).Show("text", "caption");

            Assert.Equal(DialogResult.Abort, result);
            Assert.True(onUiThread);
            Assert.Equal("caption", box.Text);
            Assert.Same(owner, box.Owner);
            // Closing the owner ends its Application.Run, so the UI thread can be joined.
            owner.Invoke(new MethodInvoker(owner.Close));
            Assert.True(ui.Join(15000));
        }
    }
}
