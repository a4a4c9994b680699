namespace BrivaTec
{
    /// <summary>
    /// A helper component that is started by the core and takes no notices.
    /// </summary>
    public interface IUtility : IComponent
    {
        bool Init(ICore4Utility core, AppConfigObject cfgObj, UtilityInitArgs args);
    }
}
