namespace BrivaTec
{
    /// <summary>
    /// Keys of the notices the core sends. kStartupCompleted is broadcast once all components are
    /// created, and the plugins take it as kInit, so both are 12.
    /// </summary>
    public enum SysNoticeKey
    {
        kRestart,
        kExit,
        kShowDialog,
        kShowInContainer,
        kShow,
        kHide,
        kShowTaskBar,
        kStartupCompleted = 12,
        kInit = 12
    }
}
