/*
 * Tests notice delivery through cores started in console mode. Asynchronous and synchronous
 * notices to one plugin bring back that plugin's result. Three hundred queued notices are each
 * answered once by the core built with 1, even though every callback throws. List and FindAll
 * notices reach each live plugin and skip a disposed one, and a broadcast reaches service, WinForm
 * and control plugins. The base core fails with fixed messages for a missing or disposed receiver,
 * an app notice it does not handle, an unknown system key and an unknown peer type, while a
 * subclass can answer app notices itself.
 */
using System;
using System.Threading;
using BrivaTec.Core;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// Notices to one plugin, to a list, to all and to the core, and their failed results.
    /// </summary>
    public class NoticeTests
    {
        /// <summary>
        /// The service tag under which the Echo plugins are created and found.
        /// </summary>
        private const int Service = (int)PlugingTypeEnum.kService;

        [Fact]
        public void NotifyAndSyncNotifyReachThePluginAndBringItsResultBack()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                PluginHandle handle = core.FindPlugin("Echo", "echo", Service);
                NoticeResult async = null;
                ManualResetEvent done = new ManualResetEvent(false);

                // Notify returns true as soon as the notice is queued. The callback brings the
                // result later, so the test waits on done before reading it.
                Assert.True(handle.Notify(null, new AppNoticeContent(1, "async"), NoticePriority.High, r => { async = r; done.Set(); }));
                Assert.True(done.WaitOne(15000));
                NoticeResult sync = handle.SyncNotify(null, new AppNoticeContent(2, "sync"));

                Assert.True(async.Result);
                Assert.Equal("async", async.ResultObj);
                Assert.True(sync.Result);
                Assert.Equal("sync", sync.ResultObj);
                // The synchronous result carries the plugin's own message, which here is "Echo_0".
                Assert.Equal("Echo_0", sync.Message);
            }
        }

        [Fact]
        public void EveryQueuedNoticeIsAnsweredOnceByASingleWorkerThoughItsCallbackThrows()
        {
            using (CoreBase core = Helpers.StartCore(new CoreBase(1)))
            {
                PluginHandle handle = core.FindPlugin("Echo", "echo", Service);
                int answered = 0;
                for (int i = 0; i < 300; i++)
                {
                    // Every callback throws, yet the count must end at exactly 300: a throwing
                    // callback neither stops the queue nor causes a notice to be answered twice.
                    Assert.True(handle.Notify(null, new AppNoticeContent(9, i), NoticePriority.Normal, r =>
                    {
                        Interlocked.Increment(ref answered);
                        throw new InvalidOperationException("callback");
                    }));
                }

                // Waits until the plugin has recorded all 300 notices with key 9 and every
                // callback has run. The message reports the count on failure.
                Assert.True(Helpers.WaitUntil(() => Helpers.Plugin<EchoService>(handle).Record.Count(9) == 300 && answered >= 300), "answered " + answered);
                // A short pause lets any late duplicate callback land before the exact-count
                // check.
                Thread.Sleep(100);
                Assert.Equal(300, answered);
            }
        }

        [Fact]
        public void ToOnePluginFailsWithoutOrWithADisposedReceiver()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                PluginHandle handle = core.FindPlugin("Echo", "echo", Service);
                // A notice to one plugin with a null receiver fails with its own message, and
                // nothing reaches any plugin.
                NoticeResult noReceiver = core.SyncNotify(new AppNotice(2, (int)NoticeProcessType.kDispatchToPlugin, null, null, new AppNoticeContent(1, null)));
                handle.Plugin.Dispose();
                // The handle outlives its disposed plugin, but the notice then fails with the
                // disposed-receiver message and is not recorded.
                NoticeResult disposed = handle.SyncNotify(null, new AppNoticeContent(1, null));

                Assert.False(noReceiver.Result);
                Assert.Equal("消息接收者为空或者指定错误的对象。", noReceiver.Message);
                Assert.False(disposed.Result);
                Assert.Equal("消息接收者已经释放。", disposed.Message);
                Assert.Empty(Helpers.Plugin<EchoService>(handle).Record.Keys);
            }
        }

        [Fact]
        public void ListNotifyReachesEveryLivePluginAndSkipsDisposedOnes()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                EchoService first = Helpers.Plugin<EchoService>(core.FindPlugin("Echo", "echo", Service));
                // A second Echo instance, with alias "e2", so FindPlugins by component id returns
                // both.
                EchoService second = Helpers.Plugin<EchoService>(core.CreatePlugin(Service, "Echo", "e2"));

                // The synchronous list notice with key 7 reaches both plugins. After the second
                // plugin is disposed, the FindAll notice with key 8 reaches only the first.
                NoticeResult sync = core.FindPlugins("Echo", Service).SyncNotify(null, new AppNoticeContent(7, "list"));
                second.Dispose();
                ManualResetEvent done = new ManualResetEvent(false);
                Assert.True(core.FindAll(Service).Notify(null, new AppNoticeContent(8, "all"), NoticePriority.Normal, r => done.Set()));
                Assert.True(done.WaitOne(15000));

                Assert.True(sync.Result);
                Assert.Equal(1, first.Record.Count(7));
                Assert.Equal(1, second.Record.Count(7));
                Assert.Equal(1, first.Record.Count(8));
                Assert.Equal(0, second.Record.Count(8));
            }
        }

        [Fact]
        public void BroadcastReachesEveryPluginKind()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                // The broadcast is recorded once, under key 5, by a plugin of each kind checked
                // below: service, WinForm and control.
                NoticeResult result = core.SyncNotify(new AppNotice(2, (int)NoticeProcessType.kDispatchToBroadcast, null, null, new AppNoticeContent(5, "b")));

                Assert.True(result.Result);
                Assert.Equal(1, Helpers.Plugin<EchoService>(core.FindPlugin("Echo", "echo", Service)).Record.Count(5));
                Assert.Equal(1, Helpers.Plugin<TestMainForm>(core.FindPlugin("MainForm", "main", (int)PlugingTypeEnum.kWinFormControl)).Record.Count(5));
                Assert.Equal(1, Helpers.Plugin<TestPanel>(core.FindPlugin("Panel", "panel", (int)PlugingTypeEnum.kControl)).Record.Count(5));
            }
        }

        [Fact]
        public void TheCoreAnswersAppNoticesThroughItsOverride()
        {
            // AnsweringCore supplies the core's own handling of app notices, and its result
            // carries back the content "q".
            using (CoreBase core = Helpers.StartCore(new AnsweringCore()))
            {
                NoticeResult result = core.SyncNotify(new AppNotice(2, (int)NoticeProcessType.kDispatchToAppCore, null, null, new AppNoticeContent(3, "q")));

                Assert.True(result.Result);
                Assert.Equal("q", result.ResultObj);
            }
        }

        [Fact]
        public void TheBaseCoreRejectsAppNoticesUnknownSysKeysAndUnknownPeerTypes()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                // The base core handles no app notices sent to it, so it fails with a fixed
                // message.
                NoticeResult app = core.SyncNotify(new AppNotice(2, (int)NoticeProcessType.kDispatchToAppCore, null, null, new AppNoticeContent(3, null)));
                // Key 99 is not a system notice key, and the failure message names it in brackets.
                NoticeResult sys = core.SyncNotify(new SysNotice(2, (int)NoticeProcessType.kDispatchToAppCore, null, null, new SysNoticeContent(99, null)));
                // Peer type 9 lies outside NoticeProcessType's values 0 to 3, so the message
                // reports that no handling for it was found.
                NoticeResult peer = core.SyncNotify(new AppNotice(2, 9, null, null, new AppNoticeContent(3, null)));

                Assert.False(app.Result);
                Assert.Equal("基类中未实现AppNotice的处理。", app.Message);
                Assert.False(sys.Result);
                Assert.Contains("NoticeKey:[99]", sys.Message);
                Assert.False(peer.Result);
                Assert.Equal("未找到PeerType解析部分,PeerType[9]", peer.Message);
            }
        }
    }
}
