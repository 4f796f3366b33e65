/*
 * Holds one tool-list entry: its position, id and type, then optional machining data and ten free
 * text values. Nothing here sets a default, so unset strings and nullable numbers stay null.
 */
namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// One entry of a tool list.
    /// </summary>
    public class ToolListEntry
    {
        public int ListPosition { get; set; }

        public string EntryId { get; set; }

        /// <summary>
        /// The numeric value is 1 to 5. Its ToolListEntryTypeFlags bit is 1 &lt;&lt; (value − 1),
        /// so Station, 4, gives bit 8.
        /// </summary>
        public ToolListEntryType Type { get; set; }

        public int? Quantity { get; set; }

        public string ToolNumber { get; set; }

        public string DuploNumber { get; set; }

        public int? TechnologyPosition { get; set; }

        public string Subroutine { get; set; }

        public string CuttingEdgePosition { get; set; }

        public string MagazineLocation { get; set; }

        /// <summary>
        /// At most five digits.
        /// </summary>
        public double? CuttingTime { get; set; }

        public int? Spindle { get; set; }

        /// <summary>
        /// Value1 to Value10 are plain strings with no fixed meaning here.
        /// </summary>
        public string Value1 { get; set; }

        public string Value2 { get; set; }

        public string Value3 { get; set; }

        public string Value4 { get; set; }

        public string Value5 { get; set; }

        public string Value6 { get; set; }

        public string Value7 { get; set; }

        public string Value8 { get; set; }

        public string Value9 { get; set; }

        public string Value10 { get; set; }
    }
}
