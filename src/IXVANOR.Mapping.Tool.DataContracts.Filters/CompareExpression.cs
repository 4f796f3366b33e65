namespace IXVANOR.Mapping.Tool.DataContracts.Filters
{
    /// <summary>
    /// How a filter compares a stored value with its own.
    /// </summary>
    public enum CompareExpression
    {
        Equal,
        NotEqualTo,
        GreaterThan,
        GreaterThanOrEqual,
        SmallerThan,
        SmallerThanOrEqual
    }
}
