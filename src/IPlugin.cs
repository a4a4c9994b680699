namespace BrivaTec
{
    /// <summary>
    /// A component that is started by the core and takes notices.
    /// </summary>
    public interface IPlugin : IComponent
    {
        bool Init(ICore4Plugin core, AppConfigObject cfgObj, PluginInitArgs args);

        void OnNotify(PluginHandle sender, NoticeContent content, string noticeType, ref NoticeResult result);
    }
}
