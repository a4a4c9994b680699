/*
 * Abstract base for notices: id, type name, priority, peer type, sender, receiver and content. It
 * also carries a callback that only code in this assembly can set.
 */
using BrivaTec.Core.Collection;

namespace BrivaTec
{
    public abstract class Notice
    {
        public abstract string NoticeGUID { get; }
        public abstract string NoticeType { get; }
        /// <summary>
        /// 消息优先级
        /// </summary>
        public abstract int Priority { get; }
        public abstract int PeerType { get; }
        public abstract IPlugin Sender { get; }
        public abstract IPluginHandle Reciver { get; }
        public abstract NoticeContent Content { get; }

        internal NoticeAsyncCallback NotifyCallback { get; set; }
    }
}
