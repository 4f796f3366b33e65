namespace IXVANOR.Mapping.Tool.DataContracts.FileHandling
{
    /// <summary>
    /// The kinds of a tool's CAD files, told by their extension: .stp or .step, .dxf and .png.
    /// </summary>
    public enum MappingFileType
    {
        Step,
        Dxf,
        Png
    }
}
