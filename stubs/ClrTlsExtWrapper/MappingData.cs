// Stand-in for the native mapping engine ClrTlsExtWrapper, which can't be had here: the content of
// its JSON data file, which stands in for the engine's database.
using System.Collections.Generic;

namespace ClrTlsExtWrapper
{
    internal class MappingData
    {
        /// <summary>
        /// The system ids that tlsMappingCreate accepts.
        /// </summary>
        public List<string> Systems { get; set; } = new List<string>();
        public List<MachineData> Machines { get; set; } = new List<MachineData>();
        public List<ToolData> Tools { get; set; } = new List<ToolData>();
        public List<ToolListData> ToolLists { get; set; } = new List<ToolListData>();
    }

    internal class MachineData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string GroupId { get; set; }
        public string GroupName { get; set; }
    }

    internal class ToolData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string CadId { get; set; }
        /// <summary>
        /// 1 milling, 2 turning.
        /// </summary>
        public short ToolType { get; set; }
        /// <summary>
        /// The engine's unit code.
        /// </summary>
        public short MetricOrInch { get; set; }
        public string DestClassId { get; set; }
        public string DestClassGroupId { get; set; }
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public int? LastChange { get; set; }
        public StateData NewState { get; set; }
        public StateData WornState { get; set; }
        public List<ParameterData> Parameters { get; set; } = new List<ParameterData>();
    }

    internal class StateData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
    }

    internal class ParameterData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A System type's name with an optional maximum length and precision, as "Decimal:10:3".
        /// </summary>
        public string FieldType { get; set; }
        public string Unit { get; set; }
        public short Category { get; set; }
        public bool Mandatory { get; set; }
        public bool Hidden { get; set; }
        public short? SortPos { get; set; }
        public List<ValueData> Values { get; set; } = new List<ValueData>();
    }

    internal class ValueData
    {
        /// <summary>
        /// The value as invariant-culture text.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Up to three key values.
        /// </summary>
        public List<string> Keys { get; set; } = new List<string>();
    }

    /// <summary>
    /// A tool list: its header by list data key (LISTID, NCPROGRAM, PARTNAME, MATERIALID,
    /// MATERIALNAME, MACHINEID, STATEID1, STATEID2) and its entries by entry key.
    /// </summary>
    internal class ToolListData
    {
        public Dictionary<string, string> Header { get; set; } = new Dictionary<string, string>();
        public List<Dictionary<string, string>> Entries { get; set; } = new List<Dictionary<string, string>>();
    }
}
