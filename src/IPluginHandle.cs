namespace BrivaTec
{
    /// <summary>
    /// The receiver of a notice: one plugin or a list of plugins.
    /// </summary>
    public interface IPluginHandle
    {
    }
}
