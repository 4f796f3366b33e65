namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// Which of a tool's states a ToolState is.
    /// </summary>
    public enum StateNumber
    {
        New = 1,
        Worn = 2
    }
}
