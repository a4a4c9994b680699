namespace BrivaTec
{
    /// <summary>
    /// Where the core sends a notice (its PeerType).
    /// </summary>
    public enum NoticeProcessType
    {
        kDispatchToAppCore = 0,
        kDispatchToPlugin = 1,
        kDispatchToPluginList = 2,
        kDispatchToBroadcast = 3
    }
}
