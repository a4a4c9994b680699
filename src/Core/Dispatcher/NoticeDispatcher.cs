using System;
using System.Collections.Generic;
using BrivaTec;
using System.Threading;
using System.Diagnostics;
using BrivaTec.Core.Collection;

namespace BrivaTec.Core.Dispatcher
{
    /// <summary>
    /// 消息分发器
    /// </summary>
    class NoticeDispatcher : IDisposable
    {
        /// <summary>
        /// Key name for a thread data slot; the dispatcher reads and writes only the
        /// _threadUsedStateDic map, never a slot by this name.
        /// </summary>
        private const string THREAD_DATASLOT = "is_inuse";
        /// <summary>
        /// Static, so the lock is shared by every dispatcher instance in the process, not just this
        /// one.
        /// </summary>
        private static object _syncroot = new object();

        public event HandlingNoticeDelegate OnHandlingNotice;
        public event HandledNoticeDelegate OnHandledNotice;

        private int _concurrency = 1;
        /// <summary>
        /// Maps a worker thread's Name (a GUID string) to whether it is running a handler right
        /// now. Written only under _syncroot.
        /// </summary>
        private Dictionary<string, bool> _threadUsedStateDic = new Dictionary<string, bool>();
        private List<Thread> _threadList;
        private NoticeTaskQueue<Notice> _taskQueue;
        private bool _stopped = false;

        private ICore4Component _logger;

        /// <summary>
        /// A concurrency below 1 is raised to 1, so there is always at least one worker thread.
        /// </summary>
        public NoticeDispatcher(int concurrency, ICore4Component logger) 
        {
            _logger = logger;

            _taskQueue = new NoticeTaskQueue<Notice>();
            _threadList = new List<Thread>();
            if (concurrency < 1)
            {
                _concurrency = 1;
            }
            else 
            {
                _concurrency = concurrency;
            }
        }

        /// <summary>
        /// 分发方案：消息队列+线程空闲检测实现
        /// 其他方案：根据Plugin的类型启动相应数量的线程池执行现成，
        /// 方案粒度比较大（每个线程池内需要循环，需要独立存放消息队列），这对于Plugin之间线程的独立性和可控性带来不便，
        /// 并且此实现方式会使代码变得非常丑陋。
        /// </summary>
        /// <param name="notice"></param>
        public void AddTask(Notice notice)
        {
            // The queue orders tasks by the notice's Priority; the dispatcher itself never sorts.
            _taskQueue.Enqueue(new NoticeTaskModel<Notice>(notice, notice.Priority));
            _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: 添加消息到队列{0}", notice.ToString());
            // Starts or wakes a worker after the enqueue; without this a queued notice waits until
            // some worker finishes its current task.
            OnAddTask();
        }

        /// <summary>
        /// Runs the handler on the caller's thread and returns its result; OnHandledNotice is not
        /// raised on this path.
        /// </summary>
        public NoticeResult SyncAddTask(Notice notice)
        {
            Console.WriteLine("SyncAddTask :: notice:{0},curThread:{1}", notice.ToString(), Thread.CurrentThread.ManagedThreadId);
            return OnActionHandlingNotice(notice);
        }

        /// <summary>
        /// Drops queued notices that have not started; a notice a worker is already handling keeps
        /// running.
        /// </summary>
        public void Reset() 
        {
            _taskQueue.Clear();
        }

        protected void OnAddTask()
        {
            // Nothing to hand out, so no thread is started or woken.
            if (_taskQueue.Count <= 0) {
                return;
            }

            bool result = false;
            lock (_syncroot)
            {
                // Pool is full: wake the idle workers rather than creating another. Below the limit
                // a new thread is made on every call, even when an existing worker is idle.
                if (_threadList.Count >= _concurrency)
                {
                    //循环判断线程使用状况，如果没有立刻找到空闲的线程，直接退出。
                    foreach (Thread t in _threadList)
                    {
                        // A thread counts as idle only if it is blocked and its map entry says it
                        // is not handling a notice.
                        if ((t.ThreadState & System.Threading.ThreadState.WaitSleepJoin) != 0 && !_threadUsedStateDic[t.Name])
                        {
                            _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: OnAddTask ::开启线程{0}执行消息。", t.ManagedThreadId);

                            result = true;
                            // The workers wait on this lock, so the pulse wakes them and each loops
                            // back to Dequeue; the lock is static, so every waiting worker is woken.
                            Monitor.PulseAll(_syncroot);
                            break;
                        }
                    }

                    // If no worker is idle the task stays queued; a busy worker picks it up when
                    // it dequeues again after its current task.
                    if (!result)
                    {
                        _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: OnAddTask :: 未立刻找到空闲线程执行消息。");
                    }
                }
                else
                {
                    _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: OnAddTask ::开启新线程执行消息。");
                    StartNewThread();
                }
            }
        }

        /// <summary>
        /// 开启新线程处理消息，处理完成之后休眠线程，直到被唤醒或中断。
        /// </summary>
        private void StartNewThread()
        {
            Thread newThread = new Thread(delegate()
            {
                NoticeTaskModel<Notice> task = null;

                while (!_stopped)
                {
                    try
                    {
                        _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: StartNewThread :: 线程【{0}】开始恢复或继续执行", Thread.CurrentThread.ManagedThreadId);
                        // Returns null when the queue is empty; the worker then sleeps until
                        // interrupted.
                        task = _taskQueue.Dequeue();
                        _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: StartNewThread :: 线程【{0}】执行task:{1}", Thread.CurrentThread.ManagedThreadId, (task == null ? "无消息" : task.Notice.ToString()));

                        if (task != null)
                        {
                            _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: StartNewThread :: 线程【{0}】处理消息【{1},priority:{2}】开始》", Thread.CurrentThread.ManagedThreadId, task.Notice.ToString(), task.Priority);
                            // Set once the handled event has been raised, so a handler that throws is
                            // not raised again with a failed result.
                            bool reported = false;
                            try
                            {
                                lock (_syncroot) {
                                    // Marked busy before the handler runs so OnAddTask will not
                                    // interrupt it mid-handler.
                                    _threadUsedStateDic[Thread.CurrentThread.Name] = true;
                                }

                                _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: StartNewThread :: 消息{0}开始执行", task.Notice.ToString());
                                NoticeResult result = OnActionHandlingNotice(task.Notice);
                                _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: StartNewThread :: 消息{0}执行完成", task.Notice.ToString());
                                reported = true;
                                OnActionHandledNotice(task.Notice, result);
                                _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: StartNewThread :: 消息{0}通知完成", task.Notice.ToString());
                            }
                            catch (ThreadInterruptedException ex)
                            {
                                //为了优化频繁的创建线程销毁线程，当线程执行完成之后，将线程休眠，直到被唤醒。
                            }
                            catch (Exception ex)
                            {
                                _logger.Log(LoggerType.kDebug, "[NoticeDispatcher] :: StartNewThread :: 消息{0}处理出错{1}", task.Notice.ToString(), ex.Message);
                                string msg = string.Format("处理任务出错，信息为：{0}", ex.Message);
                                NoticeResult result = new SysNoticeResult(false, msg);
                                if (!reported)
                                {
                                    OnActionHandledNotice(task.Notice, result);
                                }
                            }
                            finally
                            {
                                // Always mark the thread idle again, even after a failure, or it
                                // would never be woken again.
                                lock (_syncroot) {
                                    _threadUsedStateDic[Thread.CurrentThread.Name] = false;
                                }
                            }
                            Console.WriteLine("线程【{0}】处理消息【{1},priority:{2}】结束《《《《《《《", Thread.CurrentThread.ManagedThreadId, task.Notice.ToString(), task.Priority);
                        }
                        else
                        {
                            // Idle workers park here instead of exiting. The queue is checked again
                            // under the lock OnAddTask pulses, so a notice added meanwhile is not
                            // missed; Dispose wakes them with Interrupt.
                            lock (_syncroot)
                            {
                                if (_taskQueue.Count <= 0)
                                {
                                    Monitor.Wait(_syncroot);
                                }
                            }
                        }
                    }
                    catch (ThreadInterruptedException) { }
                    catch (Exception ex)
                    {
                        // A handled-notice handler that throws on a failed result must not end
                        // the worker, and with it the process.
                        _logger.Log(LoggerType.kError, "[NoticeDispatcher] :: StartNewThread :: 通知出错{0}", ex.Message);
                    }
                }
            });
            // Background threads do not keep the process alive at exit.
            newThread.IsBackground = true;
            // The GUID name is the key into _threadUsedStateDic, so it must be set before Start.
            newThread.Name = Guid.NewGuid().ToString();
            // Registered as idle before the thread starts, under the lock OnAddTask holds, so
            // OnAddTask can look up its name and Dispose never interrupts it waiting for that lock.
            _threadUsedStateDic[newThread.Name] = false;
            _threadList.Add(newThread);

            newThread.Start();
        }

        /// <summary>
        /// Returns null when no handler is attached or the handler leaves e.Result unset.
        /// </summary>
        protected NoticeResult OnActionHandlingNotice(Notice notice)
        {
            NoticeResult noticeResult = null;
            HandlingNoticeEventArgs e = new HandlingNoticeEventArgs(notice);
            if (OnHandlingNotice != null)
            {
                OnHandlingNotice(this, e);
                noticeResult = e.Result;
            }
            return noticeResult;
        }

        protected void OnActionHandledNotice(Notice notice, NoticeResult result)
        {
            if (OnHandledNotice != null)
            {
                OnHandledNotice(this, new HandledNoticeEventArgs(notice, result));
            }
        }

        #region IDispose
        public bool Disposing { get; private set; }
        public bool IsDisposed { get; private set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // Set before the interrupts so each woken worker sees it and leaves its loop.
                    _stopped = true;
                    // Handlers are detached first, so any notice a worker is still running
                    // finishes without raising events.
                    this.OnHandledNotice = null;
                    this.OnHandlingNotice = null;

                    lock (_syncroot)
                    {
                        foreach (Thread thrd in _threadList)
                        {
                            thrd.Interrupt();
                        }
                    }
                    _threadList.Clear();
                    // Cleared, not disposed: a worker that is still finishing its loop may
                    // dequeue once more, and then finds the queue empty and stops.
                    _taskQueue.Clear();
                }
            }
            IsDisposed = true;
        }

        public void Dispose()
        {
            Disposing = true;
            this.Dispose(Disposing);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// 事件参数
    /// </summary>
    public class HandlingNoticeEventArgs : EventArgs
    {
        public Notice Notice { get; set; }
        public NoticeResult Result { get; set; }

        public HandlingNoticeEventArgs(Notice notice )
            : base()
        {
            this.Notice = notice;
        }
    }

    /// <summary>
    /// 接受消息事件参数
    /// </summary>
    public class HandledNoticeEventArgs : HandlingNoticeEventArgs
    {
        public HandledNoticeEventArgs(Notice notice, NoticeResult result)
            : base(notice)
        {
            this.Result = result;
        }
    }
}
