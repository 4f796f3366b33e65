using System.Collections.Generic;

namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A tool list with its entries, as read and as transferred.
    /// </summary>
    public class ToolList
    {
        public string Id { get; set; }

        public string NcProgramId { get; set; }

        public string WorkpieceDescription { get; set; }

        public string MachineId { get; set; }

        public List<ToolListEntry> ToolListEntries { get; set; }
    }
}
