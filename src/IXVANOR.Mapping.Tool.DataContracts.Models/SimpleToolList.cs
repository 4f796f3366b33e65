/*
 * Holds a tool-list header as eleven settable strings: the list id, NC program, workpiece, the ids
 * and names of material, machine and machine group, and two state ids.
 */
namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A tool list's header, without its entries.
    /// </summary>
    public class SimpleToolList
    {
        /// <summary>
        /// This Id is what GetToolList takes to read the list with its entries.
        /// </summary>
        public string Id { get; set; }

        public string NcProgramId { get; set; }

        public string WorkpieceDescription { get; set; }

        public string MaterialId { get; set; }

        public string MaterialName { get; set; }

        public string MachineId { get; set; }

        public string MachineName { get; set; }

        public string MachineGroupId { get; set; }

        public string MachineGroupName { get; set; }

        public string PrimaryStateId { get; set; }

        public string SecondaryStateId { get; set; }
    }
}
