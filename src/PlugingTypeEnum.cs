namespace BrivaTec
{
    /// <summary>
    /// Component kinds as the core routes them; a component's Tag holds one of these numbers.
    /// </summary>
    public enum PlugingTypeEnum
    {
        kWinFormControl = 2000,
        kService = 2001,
        kControl = 2002,
        kUtility = 1000
    }
}
