/*
 * Orders notice tasks for List.Sort by delegating to each task's own priority comparison.
 */
using System;
using System.Collections.Generic;

namespace BrivaTec.Core.Collection
{
    internal class NoticeTaskComparer<TNotice> : IComparer<NoticeTaskModel<TNotice>>
    {
        #region IComparer

        public int Compare(NoticeTaskModel<TNotice> x, NoticeTaskModel<TNotice> y)
        {
            return x.CompareTo(y);
        }

        #endregion
    }
}
