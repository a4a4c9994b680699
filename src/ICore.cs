namespace BrivaTec
{
    /// <summary>
    /// The core as the runtime managers and the start form see it.
    /// </summary>
    public interface ICore : ICore4Plugin, ICore4Utility
    {
    }
}
