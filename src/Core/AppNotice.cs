/*
 * Immutable application-level notice. The constructor fixes priority, peer type, sender, receiver
 * and content, and the overrides only return them. Each instance gets its own GUID-based id when
 * it is created, and ToString turns these fields into a log line.
 */
using System;

namespace BrivaTec.Core
{
    public class AppNotice : Notice
    {
        public const string NOTICE_TYPE = "AppNotice";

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
        /// content is typed as AppNoticeContent, so an app notice can only carry app content.
        /// </summary>
        public AppNotice(int priority, int peerType, IPlugin sender, IPluginHandle reciver, AppNoticeContent content)
        {
            _priority = priority;
            _peerType = peerType;
            _sender = sender;
            _reciver = reciver;
            _content = content;
        }

        public override string ToString()
        {
            // Each missing field prints "null" instead of throwing. The sender appears as its
            // component id and alias joined by "|".
            return string.Format("[Type:AppNotice][Rec:{0}],[Sender:{1}],[Key:{2}],[GUID:{3}]",
                _reciver == null ? "null" : _reciver.ToString(),
                _sender == null ? "null" : _sender.ComponentId + "|" + _sender.AliasInstance,
                _content == null ? "null" : _content.Key.ToString(),
                _noticeGUID);
        }
    }
}
