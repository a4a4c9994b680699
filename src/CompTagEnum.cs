namespace BrivaTec
{
    /// <summary>
    /// Tags of the base classes; each has the same number as its kind in PlugingTypeEnum.
    /// </summary>
    public enum CompTagEnum
    {
        COMP_TAG_WINFORM_PLUGIN = 2000,
        COMP_TAG_USERCONTROL_PLUGIN = 2002,
        COMP_TAG_UTILITY = 1000
    }
}
