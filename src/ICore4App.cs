namespace BrivaTec
{
    /// <summary>
    /// What the host process asks of the core.
    /// </summary>
    public interface ICore4App
    {
        bool RunOnThread(CoreRunArgs args = null);

        void ResetCore();

        void RestartApplication();

        void ExitApplication();
    }
}
