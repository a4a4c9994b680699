using System.ComponentModel;

namespace BrivaTec
{
    /// <summary>
    /// What the plugin handles ask of the core.
    /// </summary>
    public interface ICore4PluginHandle : ICore4Component
    {
        NoticeResult SyncNotify(Notice notice);

        void Add2TopContainer(IPlugin plugin);

        void RemovePlugin(IPlugin plugin);

        ISynchronizeInvoke SyncInvoke { get; }
    }
}
