// Stand-in for the native mapping engine ClrTlsExtWrapper, which can't be had here: a small engine
// over one JSON data file that stands in for the engine's database. Every call reads the file and
// UpSertList writes it back, so several engines and later clients see the same data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace ClrTlsExtWrapper
{
    /// <summary>
    /// Maps tools and tool lists of the data file. InitAndMap loads one entry, which the getters
    /// then read.
    /// </summary>
    public class clrMapping : IDisposable
    {
        #region fields

        private const string ListIdKey = "LISTID";
        private const string ListPositionKey = "LISTLISTPOS";
        private const string EntryIdKey = "ID";
        private const string EntryTypeKey = "IDTYPE";
        private const string MachineIdKey = "MACHINEID";

        private static readonly JsonSerializerOptions s_JsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true };
        private static readonly string[] s_HeaderParameterIds = { "_Id", "_Name", "_Name2", "_CadId", "_ToolType", "_MetricOrInch", "_DestClassId", "_DestClassGroupId", "_LastChangeTimestamp" };
        private static readonly string[] s_ListDataKeys = { ListIdKey, "NCPROGRAM", "PARTNAME", "MATERIALID", "MATERIALNAME", MachineIdKey, "MACHINENAME", "MACHINEGROUPID", "MACHINEGROUPNAME", "STATEID1", "STATEID2" };
        private static readonly string[] s_EntryKeys = { ListIdKey, ListPositionKey, EntryIdKey, EntryTypeKey, "TOOLNUMBER", "DUPLONUMBER", "TECHNOPOS", "SUBROUTINE", "MAGAZINE", "CUTTIME", "QUANTITY", "VALUE1", "VALUE2", "VALUE3", "VALUE4", "VALUE5", "VALUE6", "VALUE7", "VALUE8", "VALUE9", "VALUE10", "SPINDLE", "CUTPOSITION" };
        /// <summary>
        /// The signs a filter value may start with, each followed by a space; longer ones first.
        /// </summary>
        private static readonly string[] s_Signs = { ">=", "<=", "<>", ">", "<" };

        private Dictionary<string, string> m_Settings = new Dictionary<string, string>();
        private string m_DataFile;
        private ToolData m_Tool;
        private ToolListData m_List;
        private List<Tuple<string, string>> m_ListRow;
        #endregion

        #region initialization

        /// <summary>
        /// Keeps the settings; DataFile names the data file, relative to the current folder.
        /// </summary>
        public bool Init(Dictionary<string, string> settings)
        {
            m_Settings = new Dictionary<string, string>(settings);

            try
            {
                m_DataFile = Path.GetFullPath(GetValue(m_Settings, "DataFile"));
                Load();
            }
            catch (Exception ex)
            {
                throw new WrapperException.InitializationException("The data file can't be read.", ex.InnerException ?? ex, GetValue(m_Settings, "DataFile"));
            }

            return true;
        }

        /// <summary>
        /// Reads the ini file's key=value lines as the settings; sections and ; comments are skipped.
        /// </summary>
        public bool Init(string iniFile)
        {
            string[] lines;

            try
            {
                lines = File.ReadAllLines(iniFile);
            }
            catch (Exception ex)
            {
                throw new WrapperException.InitializationException("The ini file can't be read.", ex, iniFile);
            }

            var settings = new Dictionary<string, string>();

            foreach (var line in lines.Select(l => l.Trim()))
            {
                var separator = line.IndexOf('=');

                if (separator > 0 && !line.StartsWith("[") && !line.StartsWith(";"))
                {
                    settings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            return Init(settings);
        }

        public bool tlsMappingCreate(string masterSystemId, string targetSystemId)
        {
            return tlsMappingCreate(masterSystemId, targetSystemId, null);
        }

        /// <summary>
        /// True when each system id given is in the data file's list of systems.
        /// </summary>
        public bool tlsMappingCreate(string masterSystemId, string targetSystemId, string solidConverterSystemId)
        {
            var systems = Load().Systems;
            return new[] { masterSystemId, targetSystemId, solidConverterSystemId }.Where(id => id != null).All(systems.Contains);
        }
        #endregion

        #region loaded entry

        /// <summary>
        /// Loads the tool with the given id, else the tool list; false when there is none.
        /// </summary>
        public bool InitAndMap(string id)
        {
            var data = Load();
            m_Tool = data.Tools.FirstOrDefault(t => t.Id == id);
            m_List = m_Tool == null ? data.ToolLists.FirstOrDefault(l => GetValue(l.Header, ListIdKey) == id) : null;
            m_ListRow = m_List != null ? ListRow(data, m_List) : null;
            return m_Tool != null || m_List != null;
        }

        public void GetItemId(ref string id)
        {
            id = m_Tool != null ? m_Tool.Id : GetValue(m_List?.Header, ListIdKey);
        }

        public void GetDestClassId(ref string classId)
        {
            classId = m_Tool?.DestClassId ?? string.Empty;
        }

        public void GetDestClassGroupId(ref string classGroupId)
        {
            classGroupId = m_Tool?.DestClassGroupId ?? string.Empty;
        }

        public void GetCadId(ref string cadId)
        {
            cadId = m_Tool?.CadId ?? string.Empty;
        }

        public short GetToolType()
        {
            return m_Tool?.ToolType ?? 0;
        }

        public short GetMetricOrInch()
        {
            return m_Tool?.MetricOrInch ?? 0;
        }

        /// <summary>
        /// Adds the loaded entry's parameters by id: a tool's own, or a tool list's header fields
        /// as text. The loaded entry decides, not isTool.
        /// </summary>
        public void GetDestParameterMap(ref Dictionary<string, MappingVal> map, bool isTool)
        {
            foreach (var parameter in m_Tool?.Parameters ?? new List<ParameterData>())
            {
                map[parameter.Id] = new MappingVal
                {
                    sParameterId = parameter.Id,
                    sParameterName = parameter.Name,
                    sFieldTypeId = parameter.FieldType,
                    sUnitName = parameter.Unit,
                    Category = parameter.Category,
                    MandatoryFlag = (short)(parameter.Mandatory ? 1 : 0),
                    HiddenFlag = (short)(parameter.Hidden ? 1 : 0),
                    SortPos = parameter.SortPos ?? short.MinValue,
                    Val = Parts(parameter.Values)
                };
            }

            foreach (var field in m_ListRow ?? new List<Tuple<string, string>>())
            {
                map[field.Item1] = TextVal(field.Item1, field.Item2);
            }
        }

        /// <summary>
        /// A text of the loaded entry and its parameters' values.
        /// </summary>
        public void GetDumpMsg(ref string dumpMsg)
        {
            var map = new Dictionary<string, MappingVal>();
            var id = string.Empty;
            GetItemId(ref id);
            GetDestParameterMap(ref map, m_Tool != null);
            var dump = new StringBuilder(m_Tool != null ? "Tool " : "Tool list ").Append(id);

            foreach (var mappingVal in map.Values)
            {
                dump.AppendLine().Append("  ").Append(mappingVal.sParameterId).Append(" = {").Append(string.Join("; ", mappingVal.Val.Values.Select(v => v.sVal))).Append('}');
            }

            dumpMsg = dump.ToString();
        }

        public void GetSolidDir(ref string solidDir)
        {
            solidDir = GetValue(m_Settings, "SolidDir");
        }
        #endregion

        #region tools

        /// <summary>
        /// The tool exists and has a destination class.
        /// </summary>
        public bool IsToolForCAMAvailable(string toolId)
        {
            var tool = Load().Tools.FirstOrDefault(t => t.Id == toolId);
            return tool != null && !string.IsNullOrEmpty(tool.DestClassId);
        }

        public void GetToolListByDestClass(ref List<List<clrMappingValBase>> rows, string classId, List<string> parameterIds, List<clrMappingParameterFilter> filters)
        {
            rows = FindTools(classId, parameterIds, filters, tool => true);
        }

        /// <summary>
        /// As the other form, for tools whose last change compares with timestamp by sign.
        /// </summary>
        public void GetToolListByDestClass(ref List<List<clrMappingValBase>> rows, string classId, List<string> parameterIds, List<clrMappingParameterFilter> filters, int timestamp, string sign)
        {
            rows = FindTools(classId, parameterIds, filters, tool => tool.LastChange.HasValue && Compare(tool.LastChange.Value.ToString(CultureInfo.InvariantCulture), sign.Trim(), timestamp.ToString(CultureInfo.InvariantCulture), false));
        }

        public void GetToolStateInfo(string toolId, ref string newStateId, ref string newStateName, ref string newStateNote, ref string wornStateId, ref string wornStateName, ref string wornStateNote)
        {
            var tool = Load().Tools.FirstOrDefault(t => t.Id == toolId);
            var newState = tool?.NewState;
            var wornState = tool?.WornState;
            newStateId = newState?.Id;
            newStateName = newState?.Name;
            newStateNote = newState?.Note;
            wornStateId = wornState?.Id;
            wornStateName = wornState?.Name;
            wornStateNote = wornState?.Note;
        }

        /// <summary>
        /// A row for each tool of the class that passes every filter: the header columns, then the
        /// named parameters, or all of them when none is named.
        /// </summary>
        private List<List<clrMappingValBase>> FindTools(string classId, List<string> parameterIds, List<clrMappingParameterFilter> filters, Func<ToolData, bool> changeFilter)
        {
            return Load().Tools
                .Where(t => t.DestClassId == classId && changeFilter(t) && filters.All(f => Passes(t, f)))
                .Select(t => HeaderColumns(t).Concat(t.Parameters.Where(p => parameterIds.Count == 0 || parameterIds.Contains(p.Id)).Select(p => new clrMappingValBase
                {
                    m_sParameterId = p.Id,
                    m_sInterfaceClassGroupFieldsName = p.Name,
                    m_sFieldTypeId = p.FieldType,
                    m_sUnitName = p.Unit,
                    m_Val = Parts(p.Values)
                })).ToList())
                .ToList();
        }

        private static IEnumerable<clrMappingValBase> HeaderColumns(ToolData tool)
        {
            var values = new[]
            {
                tool.Id, tool.Name, tool.Name2, tool.CadId, tool.ToolType.ToString(CultureInfo.InvariantCulture), tool.MetricOrInch.ToString(CultureInfo.InvariantCulture),
                tool.DestClassId, tool.DestClassGroupId, tool.LastChange?.ToString(CultureInfo.InvariantCulture)
            };

            return s_HeaderParameterIds.Select((id, i) => new clrMappingValBase
            {
                m_sParameterId = id,
                m_sInterfaceClassGroupFieldsName = id,
                m_sFieldTypeId = "String",
                m_sUnitName = string.Empty,
                m_Val = { [0] = Part(values[i], null) }
            });
        }

        /// <summary>
        /// A tool passes when one value of the filter's parameter compares true.
        /// </summary>
        private static bool Passes(ToolData tool, clrMappingParameterFilter filter)
        {
            var sign = s_Signs.FirstOrDefault(s => filter.m_sValValNum.StartsWith(s + " ")) ?? string.Empty;
            var value = sign.Length == 0 ? filter.m_sValValNum : filter.m_sValValNum.Substring(sign.Length + 1);
            var parameter = tool.Parameters.FirstOrDefault(p => p.Id == filter.m_sParameterId);

            return parameter != null && parameter.Values.Any(v => Compare(v.Value, sign, value, filter.m_bString));
        }

        private static bool Compare(string left, string sign, string right, bool asText)
        {
            int order;

            if (asText)
            {
                order = string.CompareOrdinal(left ?? string.Empty, right);
            }
            else
            {
                decimal leftNumber, rightNumber;

                if (!decimal.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out leftNumber) || !decimal.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out rightNumber))
                {
                    return false;
                }

                order = leftNumber.CompareTo(rightNumber);
            }

            switch (sign)
            {
                case ">":
                    return order > 0;
                case ">=":
                    return order >= 0;
                case "<":
                    return order < 0;
                case "<=":
                    return order <= 0;
                case "<>":
                    return order != 0;
                default:
                    return order == 0;
            }
        }
        #endregion

        #region tool lists

        public bool ListExists(string toolListId)
        {
            return Load().ToolLists.Any(l => GetValue(l.Header, ListIdKey) == toolListId);
        }

        /// <summary>
        /// A row for each list: the list data keys, with the machine's name and group.
        /// </summary>
        public void GetListData(ref List<List<Tuple<string, string>>> rows)
        {
            var data = Load();
            rows = data.ToolLists.Select(l => ListRow(data, l)).ToList();
        }

        /// <summary>
        /// A row for each entry of the list: the entry keys, "" where empty.
        /// </summary>
        public void GetListListData(ref List<List<Tuple<string, string>>> rows, string toolListId)
        {
            var list = Load().ToolLists.FirstOrDefault(l => GetValue(l.Header, ListIdKey) == toolListId);
            rows = list == null ? new List<List<Tuple<string, string>>>() : list.Entries.Select(e => EntryRow(list, e)).ToList();
        }

        /// <summary>
        /// Puts each non-empty column of the loaded list's entry at that position for that tool into
        /// the map as a text parameter, replacing one of the same id.
        /// </summary>
        public void MergeWithListMap(ref Dictionary<string, MappingVal> map, int position, string toolId)
        {
            var entry = m_List?.Entries.FirstOrDefault(e => GetValue(e, ListPositionKey) == position.ToString(CultureInfo.InvariantCulture) && GetValue(e, EntryIdKey) == toolId);

            if (entry == null)
            {
                return;
            }

            foreach (var column in EntryRow(m_List, entry).Where(c => c.Item2.Length > 0))
            {
                map[column.Item1] = TextVal(column.Item1, column.Item2);
            }
        }

        /// <summary>
        /// Creates or updates a list. With bDelete 1 the stored list goes first; otherwise its header
        /// is updated and its entries whose IDTYPE's bit (1 &lt;&lt; (IDTYPE - 1)) is set in
        /// bitMode go. The sent entries follow the remaining ones at the next positions.
        /// </summary>
        public bool UpSertList(string toolListId, string ncProgram, string partName, string machineId, List<clrListList> entries, short bDelete, short bitMode)
        {
            var data = Load();
            var list = data.ToolLists.FirstOrDefault(l => GetValue(l.Header, ListIdKey) == toolListId);

            if (list != null && bDelete == 1)
            {
                data.ToolLists.Remove(list);
                list = null;
            }

            if (list == null)
            {
                list = new ToolListData();
                list.Header[ListIdKey] = toolListId;
                data.ToolLists.Add(list);
            }

            list.Header["NCPROGRAM"] = ncProgram;
            list.Header["PARTNAME"] = partName;
            list.Header[MachineIdKey] = machineId;
            list.Entries.RemoveAll(e =>
            {
                int idType;
                return int.TryParse(GetValue(e, EntryTypeKey), out idType) && (bitMode & (1 << (idType - 1))) != 0;
            });

            var position = list.Entries.Select(e => int.Parse(GetValue(e, ListPositionKey), CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max();

            foreach (var entry in entries)
            {
                list.Entries.Add(new Dictionary<string, string>
                {
                    [ListPositionKey] = (++position).ToString(CultureInfo.InvariantCulture),
                    [EntryIdKey] = entry.m_sId,
                    [EntryTypeKey] = entry.m_IdType.ToString(CultureInfo.InvariantCulture),
                    ["TOOLNUMBER"] = entry.m_sToolNumber,
                    ["CUTTIME"] = entry.m_sCutTime
                });
            }

            try
            {
                File.WriteAllText(m_DataFile, JsonSerializer.Serialize(data, s_JsonOptions));
            }
            catch (Exception ex)
            {
                throw new WrapperException.InternalException("The data file can't be written.", ex, m_DataFile);
            }

            return true;
        }

        private static List<Tuple<string, string>> ListRow(MappingData data, ToolListData list)
        {
            var machine = data.Machines.FirstOrDefault(m => m.Id == GetValue(list.Header, MachineIdKey)) ?? new MachineData();
            var machineFields = new Dictionary<string, string> { ["MACHINENAME"] = machine.Name, ["MACHINEGROUPID"] = machine.GroupId, ["MACHINEGROUPNAME"] = machine.GroupName };

            return s_ListDataKeys.Select(k => Tuple.Create(k, GetValue(machineFields.ContainsKey(k) ? machineFields : list.Header, k))).ToList();
        }

        private static List<Tuple<string, string>> EntryRow(ToolListData list, Dictionary<string, string> entry)
        {
            return s_EntryKeys.Select(k => Tuple.Create(k, GetValue(k == ListIdKey ? list.Header : entry, k))).ToList();
        }
        #endregion

        #region system data

        /// <summary>
        /// The settings as (key, value) pairs.
        /// </summary>
        public void GetSystemData(ref List<Tuple<string, string>> systemData)
        {
            systemData = m_Settings.Select(s => Tuple.Create(s.Key, s.Value)).ToList();
        }

        /// <summary>
        /// A row for each machine: id, name, group id and group name.
        /// </summary>
        public void GetMachineData(ref List<List<Tuple<string, string>>> rows)
        {
            rows = Load().Machines.Select(m => new List<Tuple<string, string>>
            {
                Tuple.Create("ID", m.Id),
                Tuple.Create("NAME", m.Name),
                Tuple.Create("GROUPID", m.GroupId),
                Tuple.Create("GROUPNAME", m.GroupName)
            }).ToList();
        }
        #endregion

        #region helpers

        private MappingData Load()
        {
            try
            {
                return JsonSerializer.Deserialize<MappingData>(File.ReadAllText(m_DataFile), s_JsonOptions) ?? throw new InvalidDataException("The data file is empty.");
            }
            catch (Exception ex)
            {
                throw new WrapperException.InternalException("The data file can't be read.", ex, m_DataFile);
            }
        }

        private static string GetValue(Dictionary<string, string> values, string key)
        {
            string value;
            return values != null && values.TryGetValue(key, out value) && value != null ? value : string.Empty;
        }

        private static Dictionary<int, MappingValPart> Parts(IEnumerable<ValueData> values)
        {
            var parts = new Dictionary<int, MappingValPart>();

            foreach (var value in values)
            {
                parts[parts.Count] = Part(value.Value, value.Keys);
            }

            return parts;
        }

        /// <summary>
        /// A value with its key values, filled up to three.
        /// </summary>
        private static MappingValPart Part(string value, List<string> keys)
        {
            var part = new MappingValPart { sVal = value ?? string.Empty };
            part.lsKeyVal.AddRange(keys ?? new List<string>());

            while (part.lsKeyVal.Count < 3)
            {
                part.lsKeyVal.Add(string.Empty);
            }

            return part;
        }

        private static MappingVal TextVal(string key, string value)
        {
            return new MappingVal { sParameterId = key, sParameterName = key, sFieldTypeId = "String", sUnitName = string.Empty, SortPos = short.MinValue, Val = { [0] = Part(value, null) } };
        }
        #endregion

        public void Dispose()
        {
            m_Tool = null;
            m_List = null;
            m_ListRow = null;
        }
    }
}
