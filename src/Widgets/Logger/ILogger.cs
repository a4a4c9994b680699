namespace BrivaTec.Widgets.Logger
{
    /// <summary>
    /// The core's log; it writes only between Open and Close.
    /// </summary>
    public interface ILogger
    {
        void Open();

        void Close();

        bool Log(LoggerType ntype, string msg, params object[] args);
    }
}
