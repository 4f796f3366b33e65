using System;

namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A set of tool list entry types, one bit a type: the bit of IDTYPE n is 1 &lt;&lt; (n - 1).
    /// </summary>
    [Flags]
    public enum ToolListEntryTypeFlags
    {
        Machining = 1,
        Pallet = 2,
        Script = 4,
        Station = 8,
        Approach = 16
    }
}
