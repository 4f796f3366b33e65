namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// The type of a tool list entry; the value is the engine's IDTYPE code.
    /// </summary>
    public enum ToolListEntryType
    {
        Machining = 1,
        Pallet = 2,
        Script = 3,
        Station = 4,
        Approach = 5
    }
}
