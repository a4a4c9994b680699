/*
 * Runs the program's Main on its own thread through Helpers.RunMain and watches the run from the
 * test thread. The static Last fields show which instances that run created, ShownEvent and
 * Record.Initialized show how far startup got, and log text after a LogMark shows which path Main
 * took. CloseStartup ends every Main run. The last two tests use the console host and a missing
 * config instead.
 */
using System.IO;
using System.Windows.Forms;
using BrivaTec.Core;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// BrivaTec.exe's Main with and without a first window.
    /// </summary>
    public class StartupTests
    {
        /// <summary>
        /// In a Main run, SyncInvoke is a Form, so Close is sent through Invoke to its own thread.
        /// The timed Join fails the test instead of hanging if Main never returns.
        /// </summary>
        private static void CloseStartup(ICore4Plugin core, System.Threading.Thread thread)
        {
            Form startup = (Form)((CoreBase)core).SyncInvoke;
            startup.Invoke(new MethodInvoker(startup.Close));
            Assert.True(thread.Join(15000));
        }

        [Fact]
        public void MainWithComponentIdShowsThatWindowAfterTheStartupBroadcast()
        {
            // Captured first, so WaitUntil can tell when this run has made its own window.
            TestMainForm before = TestMainForm.Last;
            System.Threading.Thread thread = Helpers.RunMain("MainForm", "main");

            Assert.True(Helpers.WaitUntil(() => TestMainForm.Last != before));
            TestMainForm form = TestMainForm.Last;
            Assert.True(form.ShownEvent.WaitOne(15000));
            CoreBase core = (CoreBase)form.TheCore;
            Assert.True((bool)form.Invoke(new System.Func<bool>(() => form.Visible)));
            Assert.NotNull(core.FindUtility("Tool"));
            // Every plugin, of whichever test class, must reach OnInitiailized. The instance id
            // labels a failure.
            foreach (IPlugin plugin in core.FindAll().PluginList)
            {
                PluginRecord record = plugin is EchoService ? ((EchoService)plugin).Record
                    : plugin is TestPanel ? ((TestPanel)plugin).Record : ((TestMainForm)plugin).Record;
                Assert.True(record.Initialized.WaitOne(15000), plugin.InstanceId);
            }
            Assert.Equal(3, core.FindAll().PluginList.Count);

            form.Invoke(new MethodInvoker(form.Close));
            CloseStartup(core, thread);
        }

        [Fact]
        public void MainWithUnknownIdLogsTheErrorAndShowsNothing()
        {
            long mark = Helpers.LogMark();
            EchoService before = EchoService.Last;
            System.Threading.Thread thread = Helpers.RunMain("Nope", "none");

            // The unknown id is only logged. The config's plugins are still created, as the new
            // EchoService.Last shows, but the main form is never shown.
            Assert.True(Helpers.WaitUntil(() => Helpers.LogSince(mark).Contains("未找到插件[ComponentId:Nope")));
            Assert.NotSame(before, EchoService.Last);
            CoreBase core = (CoreBase)EchoService.Last.TheCore;
            TestMainForm form = Helpers.Plugin<TestMainForm>(core.FindPlugin("MainForm", "main", (int)PlugingTypeEnum.kWinFormControl));
            Assert.False(form.ShownEvent.WaitOne(0));

            CloseStartup(core, thread);
        }

        [Fact]
        public void MainWithoutIdRunsHeadless()
        {
            long mark = Helpers.LogMark();
            EchoService before = EchoService.Last;
            System.Threading.Thread thread = Helpers.RunMain();

            // Without an id Main logs its headless-start line. The services still initialise, but
            // the form stays hidden.
            Assert.True(Helpers.WaitUntil(() => Helpers.LogSince(mark).Contains("App启动采用无界面模式。")));
            Assert.NotSame(before, EchoService.Last);
            CoreBase core = (CoreBase)EchoService.Last.TheCore;
            Assert.True(EchoService.Last.Record.Initialized.WaitOne(15000));
            TestMainForm form = Helpers.Plugin<TestMainForm>(core.FindPlugin("MainForm", "main", (int)PlugingTypeEnum.kWinFormControl));
            Assert.False(form.ShownEvent.WaitOne(0));

            CloseStartup(core, thread);
        }

        [Fact]
        public void ConsoleHostCreatesTheComponents()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                Assert.NotNull(core.FindUtility("Tool"));
                Assert.NotNull(core.FindPlugin("Echo", "echo", (int)PlugingTypeEnum.kService));
                Assert.NotNull(core.FindPlugin("Panel", "panel", (int)PlugingTypeEnum.kControl));
                // The console host has no SyncInvoke form.
                Assert.Null(core.SyncInvoke);
            }
        }

        [Fact]
        public void StartWithoutConfigThrowsFileNotFound()
        {
            string config = Path.Combine(Helpers.Dir, "BrivaTec.xml");
            // The shared config is moved aside and moved back in finally, so later tests find it
            // again. The core must still dispose after RunOnThread throws.
            File.Move(config, config + ".away");
            try
            {
                CoreBase core = new CoreBase();
                Assert.Throws<FileNotFoundException>(() => core.RunOnThread(CoreRunArgs.Create4ConsoleApp()));
                core.Dispose();
                Assert.True(core.IsDisposed);
            }
            finally
            {
                File.Move(config + ".away", config);
            }
        }
    }
}
