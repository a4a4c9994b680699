namespace BrivaTec
{
    /// <summary>
    /// What a plugin may ask of the core: send notices, and create or find other plugins.
    /// </summary>
    public interface ICore4Plugin : ICore4Component
    {
        bool Notify(Notice notice, NoticeAsyncCallback callback = null);

        NoticeResult SyncNotify(Notice notice);

        PluginHandle CreatePlugin(int componentTag, string componentId, string instanceAlias, object userObject = null, string data = null);

        PluginHandle FindPlugin(string instanceId, int componentTag);

        PluginHandle FindPlugin(string componentId, string instanceAlias, int componentTag);

        PluginListHandle FindPlugins(string componentId, int componentTag);

        PluginListHandle FindPlugins(object userObject, int componentTag);

        PluginListHandle FindAll(int componentTag);

        PluginListHandle FindAll();
    }
}
