/*
 * Addresses a list of plugins as the target of notices sent through the core. Both methods wrap
 * the content in an AppNotice marked kDispatchToPluginList, with this handle as its target.
 */
using System.Collections.Generic;

namespace BrivaTec
{
    public class PluginListHandle: IPluginHandle
    {
        protected List <IPlugin> _pluginList;
        /// <summary>
        /// Typed as ICore4Plugin, so unlike PluginHandle the asynchronous path needs no cast.
        /// </summary>
        protected ICore4Plugin _core;

        public PluginListHandle(ICore4Plugin core, List<IPlugin> pluginList)
        {
            this._core = core;
            // The list is kept by reference, so later changes the caller makes to it show through
            // PluginList.
            this._pluginList = pluginList;
        }

        internal List<IPlugin> PluginList
        {
            get
            {
                return _pluginList;
            }
        }

        public bool Notify(IPlugin sender, BrivaTec.Core.AppNoticeContent content, NoticePriority priority = NoticePriority.Normal, NoticeAsyncCallback callback = null)
        {
            BrivaTec.Core.AppNotice notice = new BrivaTec.Core.AppNotice((int)priority, (int)NoticeProcessType.kDispatchToPluginList, sender, this, content);

            return _core.Notify(notice, callback);
        }

        public NoticeResult SyncNotify(IPlugin sender, BrivaTec.Core.AppNoticeContent content)
        {
            // The priority is fixed at Normal here, while PluginHandle.SyncNotify uses Highest.
            BrivaTec.Core.AppNotice notice = new BrivaTec.Core.AppNotice((int)NoticePriority.Normal, (int)NoticeProcessType.kDispatchToPluginList, sender, this, content);

            return _core.SyncNotify(notice);
        }

    }
}
