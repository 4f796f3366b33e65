using System;
using System.Collections.Generic;

namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A tool assembly as the target system sees it, with its mapped parameters.
    /// </summary>
    public class Tool
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string AssetId { get; set; }

        public ToolType ToolType { get; set; }

        public UnitOfMeasure UnitOfMeasure { get; set; }

        public string ClassId { get; set; }

        public string GroupId { get; set; }

        public DateTime? LastChanged { get; set; }

        public List<Parameter> Parameters { get; set; }
    }
}
