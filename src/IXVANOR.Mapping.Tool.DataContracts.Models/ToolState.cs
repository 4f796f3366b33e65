namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A state of a tool, as its new or its worn state.
    /// </summary>
    public class ToolState
    {
        public string Id { get; set; }

        public StateNumber StateNumber { get; set; }

        public string Name { get; set; }

        public string Note { get; set; }
    }
}
