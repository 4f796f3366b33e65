using System;

namespace IXVANOR.Mapping.Tool.DataContracts.FileHandling
{
    /// <summary>
    /// A CAD file of a tool: its name, kind, media type and last change.
    /// </summary>
    public class SolidConverterFileInfo
    {
        public string FileName { get; set; }

        public MappingFileType FileType { get; set; }

        public string MediaType { get; set; }

        public DateTime LastModified { get; set; }
    }
}
