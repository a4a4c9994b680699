/*
 * Addresses one plugin as the target of notices sent through the host core. Notify and SyncNotify
 * wrap the content in an AppNotice whose target is this handle and whose process type is
 * kDispatchToPlugin. They then hand that notice to the core, asynchronously or synchronously.
 */
using System.Windows.Forms;

namespace BrivaTec
{
    public class PluginHandle :IPluginHandle
    {
        protected IPlugin _plugin;
        protected ICore4PluginHandle _core;

        public PluginHandle(ICore4PluginHandle core, IPlugin destPlugin)
        {
            this._core = core;
            this._plugin = destPlugin;
        }

        internal IPlugin Plugin
        {
            get
            {
                return _plugin;
            }
        }

        public string InstanceId
        {
            get
            {
                if (_plugin == null)
                {
                    return null;
                }

                return _plugin.InstanceId;
            }
        }

        /// <summary>
        /// The core is cast to ICore4Plugin for the asynchronous path, so a core that does not
        /// implement that interface throws InvalidCastException; the method returns whatever the
        /// core's Notify returns.
        /// </summary>
        public bool Notify(IPlugin sender, BrivaTec.Core.AppNoticeContent content, NoticePriority priority = NoticePriority.Normal, NoticeAsyncCallback callback = null)
        {
            BrivaTec.Core.AppNotice notice = new BrivaTec.Core.AppNotice((int)priority, (int)NoticeProcessType.kDispatchToPlugin, sender, this , content);

            return ((ICore4Plugin)_core).Notify(notice, callback);
        }

        public NoticeResult SyncNotify(IPlugin sender, BrivaTec.Core.AppNoticeContent content)
        {
            // The priority is fixed at Highest here, while PluginListHandle.SyncNotify uses Normal.
            BrivaTec.Core.AppNotice notice = new BrivaTec.Core.AppNotice ((int)NoticePriority.Highest, (int)NoticeProcessType.kDispatchToPlugin, sender, this, content);

            return _core.SyncNotify(notice);
        }

        public override string ToString()
        {
            if (_plugin != null)
            {
                // Formats as ComponentId|AliasInstance; for example, component "Grid" with alias
                // "main" gives "Grid|main", and a handle with no plugin gives "null".
                return _plugin.ComponentId + "|" + _plugin.AliasInstance;
            }
            return "null";
        }

    }

}
