namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// The kind of a tool.
    /// </summary>
    public enum ToolType
    {
        Milling,
        Turning,
        ManufacturingTool,
        BasicToolSpecification
    }
}
