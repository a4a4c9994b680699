namespace BrivaTec
{
    /// <summary>
    /// What a utility may ask of the core.
    /// </summary>
    public interface ICore4Utility : ICore4Component
    {
        IUtility FindUtility(string componentId);

        IUtility CreateUtility(string componentId, string instanceAlias, object userObject = null, string data = null);
    }
}
