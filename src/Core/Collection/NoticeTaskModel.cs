/*
 * Wraps a notice with a priority and compares tasks by that priority alone, lower before higher,
 * so an ascending sort puts the highest priority at the end of a list.
 */
using System;

namespace BrivaTec.Core.Collection
{
    internal class NoticeTaskModel<TNotice> : IComparable<NoticeTaskModel<TNotice>>
    {
        #region Properties

        public TNotice Notice { get; set; }

        public NoticePriority Priority { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Without an explicit priority a task starts at Normal.
        /// </summary>
        public NoticeTaskModel(TNotice notice)
        {
            Notice = notice;
            Priority = NoticePriority.Normal;
        }

        /// <summary>
        /// Out-of-range integers are clamped: below Lowest becomes Lowest, above Highest becomes
        /// Highest, and the values between are cast directly to NoticePriority.
        /// </summary>
        public NoticeTaskModel(TNotice notice, int priority) : this(notice)
        {
            if (priority < (int)NoticePriority.Lowest)
            {
                Priority = NoticePriority.Lowest;
            }
            else if (priority > (int)NoticePriority.Highest)
            {
                Priority = NoticePriority.Highest;
            }
            else
            {           
                Priority = (NoticePriority)priority;
            }
        }

        #endregion

        #region IComparable<NoticeTaskModel<TNotice>>

        /// <summary>
        /// Equal priorities compare as 0, so a sort gives no defined order among them; a null other
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(NoticeTaskModel<TNotice> other)
        {
            if (this.Priority > other.Priority)
            {
                return 1;
            }
            else if (this.Priority == other.Priority)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        #endregion
    }
}
