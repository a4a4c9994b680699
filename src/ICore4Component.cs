namespace BrivaTec
{
    /// <summary>
    /// What every part of the program may ask of the core.
    /// </summary>
    public interface ICore4Component
    {
        bool Log(LoggerType ntype, string msg, params object[] args);
    }
}
