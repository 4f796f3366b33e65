namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// The unit system of a tool's values.
    /// </summary>
    public enum UnitOfMeasure
    {
        Metric,
        Inch,
        Imperial
    }
}
