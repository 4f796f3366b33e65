namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// The category of a parameter, by the engine's code.
    /// </summary>
    public enum Category
    {
        _ukn = 0
    }
}
