/*
 * Priority queue of notice tasks backed by a list that is sorted ascending after every enqueue, so
 * Dequeue removes from the tail and returns a task of the highest priority present. Every list
 * operation takes one per-instance lock. Order among equal priorities is not preserved, because
 * List.Sort is not stable.
 */
using System;
using System.Collections.Generic;

namespace BrivaTec.Core.Collection
{
    internal class NoticeTaskQueue<TNotice> : IDisposable
    {
        #region Members
         
        private List<NoticeTaskModel<TNotice>> _taskList;

        private Object _syncroot = new Object();

        #endregion

        #region Constructor

        public NoticeTaskQueue()
        {
            _taskList = new List<NoticeTaskModel<TNotice>>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// 入队
        /// </summary>
        public void Enqueue(NoticeTaskModel<TNotice> noticeTask)
        {
            lock (_syncroot)
            {
                _taskList.Add(noticeTask);
                // Re-sorting the whole list on each insert keeps the invariant that the last
                // element has the highest priority.
                InternalSort();
            }
        }

        /// <summary>
        /// 出队
        /// </summary>
        public NoticeTaskModel<TNotice> Dequeue()
        {
            lock (_syncroot)
            {
                if (_taskList.Count > 0)
                {
                    // Taking the last element avoids shifting the remaining items.
                    int currentIndex = _taskList.Count - 1;
                    NoticeTaskModel<TNotice> task = _taskList[currentIndex];
                    _taskList.RemoveAt(currentIndex);
                    return task;
                }
                else
                {
                    // An empty queue yields null rather than throwing.
                    return null;
                }
            }
        }

        public int Count
        {
            get
            {
                int count;
                lock (_syncroot)
                {
                    count = _taskList.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// Does no locking itself; callers must already hold _syncroot, as Enqueue does.
        /// </summary>
        protected void InternalSort()
        {            
            _taskList.Sort(new NoticeTaskComparer<TNotice>());
        }

        public void Clear()
        {
            lock (_syncroot)
            {
                _taskList.Clear();
            }
        }

        #endregion

        #region Dispose

        public Boolean Disposing { get; private set; }

        public Boolean IsDisposed { get; private set; }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    lock (_syncroot)
                    {
                        if (_taskList.Count > 0)
                        {
                            _taskList.Clear();
                        }
                    }

                    // After disposal the list and lock object are null, so a later Enqueue,
                    // Dequeue, Count or Clear throws.
                    _taskList = null;
                    _syncroot = null;
                }
            }

            IsDisposed = true;
        }

        public void Dispose()
        {
            Disposing = true;
            Dispose(Disposing);
            GC.SuppressFinalize(this);
        }

        #endregion
        
    }
}
