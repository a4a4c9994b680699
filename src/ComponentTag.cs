namespace BrivaTec
{
    /// <summary>
    /// Component kinds as the ntype attribute of BrivaTec.xml names them.
    /// </summary>
    public enum ComponentTag
    {
        kDefaultPlugin = 0,
        kWinFormControl = 2000,
        kService = 2001,
        kControl = 2002,
        kUtility = 1000
    }
}
