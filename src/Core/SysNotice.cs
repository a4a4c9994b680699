/*
 * Immutable system-level notice that matches AppNotice field for field. It is sealed, can only be
 * constructed inside this assembly, and takes SysNoticeContent. Each instance gets a new
 * GUID-based id at construction, and ToString formats the receiver, sender, content key and id for
 * logging.
 */
using System;

namespace BrivaTec.Core
{
    public sealed class SysNotice : Notice
    {
        public const string NOTICE_TYPE = "SysNotice";

        public override string NoticeType { get { return NOTICE_TYPE; } }
        public override int Priority { get { return _priority; } }

        public override int PeerType { get { return _peerType; } }
        public override IPlugin Sender { get { return _sender; } }
        public override IPluginHandle Reciver { get { return _reciver; } }
        public override NoticeContent Content { get { return _content; } }

        private int _priority = (int)NoticePriority.Normal;
        private int _peerType = -1;
        private IPlugin _sender = null;
        private IPluginHandle _reciver = null;
        private NoticeContent _content = null;
        private string _noticeGUID = "SysNotice_" + Guid.NewGuid().ToString("N");
        public override string NoticeGUID { get { return _noticeGUID; } }

        /// <summary>
        /// The internal constructor means code outside the assembly cannot create system notices.
        /// </summary>
        internal SysNotice(int priority, int peerType, IPlugin sender, IPluginHandle reciver, SysNoticeContent content)
        {
            _priority = priority;
            _peerType = peerType;
            _sender = sender;
            _reciver = reciver;
            _content = content;
        }

        public override string ToString()
        {
            // A missing receiver, sender or content prints "null" instead of throwing.
            return string.Format("[Type:SysNotice][Rec:{0}],[Sender:{1}],[Key:{2}],[GUID:{3}]",
                _reciver == null ? "null" : _reciver.ToString(),
                _sender == null ? "null" : _sender.ComponentId + "|" + _sender.AliasInstance,
                _content == null ? "null" : _content.Key.ToString(),
                _noticeGUID);
        }
    }
}
