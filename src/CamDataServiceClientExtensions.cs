/*
 * Converts between the ClrTlsExtWrapper interop objects and the mapping tool data contracts, in
 * both directions. The clrMapping getters return values that the wrapper reports through ref
 * arguments. Semicolon-separated directory lists are searched for mapping files, and the search
 * can be timed in debug mode through ExecuteBlock. Mapping values become Parameter and Tool
 * objects, and ParameterFilter becomes the wrapper's filter type. Positional string tuple lists
 * become tool lists, tool list entries, machines and system info. The only shared state is the
 * static field-type cache and the epoch used by the timestamp helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ClrTlsExtWrapper;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Cam.DataService.ALTABEX.Configuration;
using IXVANOR.External.Data.Utilities;
using IXVANOR.External.Data.Utilities.Extensions;
using IXVANOR.External.Logger;
using IXVANOR.Mapping.Tool.DataContracts;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Filters;
using IXVANOR.Mapping.Tool.DataContracts.Models;
using static IXVANOR.Cam.DataService.ALTABEX.Constants;
using Tool = IXVANOR.Mapping.Tool.DataContracts.Models.Tool;

namespace IXVANOR.Cam.DataService.ALTABEX
{
    internal static class CamDataServiceClientExtensions
    {
        /// <summary>
        /// Shared by both ToParameter overloads to turn a field type id into a .NET type, a maximum
        /// length and a precision; being static, one instance serves every call in the process.
        /// </summary>
        private static readonly FieldTypeResolverCache _fieldTypeResolverCache = new FieldTypeResolverCache();
        /// <summary>
        /// Epoch for the timestamp helpers, which count whole seconds from it; for example, 86400
        /// seconds is exactly one day after this instant.
        /// </summary>
        private static readonly DateTime _timestampStartDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Each element becomes one Key/Value entry; two elements with the same key make
        /// ToDictionary throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> ToDictionary(this TDMv4SettingElementCollection settingElementCollection)
        {
            return settingElementCollection.Cast<TDMv4SettingElement>().ToDictionary(element => element.Key,
                                                                                      element => element.Value);
        }

        /// <summary>
        /// The wrapper reports the id through a ref argument. Starting from string.Empty means the
        /// caller gets an empty string, not null, when the wrapper leaves the argument unchanged.
        /// </summary>
        public static string GetItemId(this clrMapping mappingEngine)
        {
            var name = string.Empty;
            mappingEngine.GetItemId(ref name);
            return name;
        }

        /// <summary>
        /// Same ref-argument pattern as GetItemId, for the destination class id.
        /// </summary>
        public static string GetDestClassId(this clrMapping mappingEngine)
        {
            var name = string.Empty;
            mappingEngine.GetDestClassId(ref name);
            return name;
        }

        /// <summary>
        /// Same ref-argument pattern as GetItemId, for the destination class group id.
        /// </summary>
        public static string GetDestClassGroupId(this clrMapping mappingEngine)
        {
            var name = string.Empty;
            mappingEngine.GetDestClassGroupId(ref name);
            return name;
        }

        /// <summary>
        /// Same ref-argument pattern as GetItemId, for the CAD id.
        /// </summary>
        public static string GetCadId(this clrMapping mappingEngine)
        {
            var name = string.Empty;
            mappingEngine.GetCadId(ref name);
            return name;
        }

        /// <summary>
        /// Same ref-argument pattern as GetItemId, for the solid directory.
        /// </summary>
        public static string GetSolidDir(this clrMapping mappingEngine)
        {
            var name = string.Empty;
            mappingEngine.GetSolidDir(ref name);
            return name;
        }

        /// <summary>
        /// The lazy search is copied into a list inside the action, so enumeration really happens
        /// within ExecuteBlock and is covered by its timing. Returning the iterator directly would
        /// defer all directory access until after the stopwatch had stopped.
        /// </summary>
        public static List<FileInfo> GetListOfMatchingFiles(this string environmentPath, bool isDebugModeActive, string cadId, MappingFileType? fileTypeFilter = null)
        {
            List<FileInfo> files = new List<FileInfo>();
            ExecuteBlock(isDebugModeActive, "Getting list of matching files", () => files.AddRange(SearchListOfMatchingFiles(environmentPath, cadId, fileTypeFilter)));
            return files;
        }

        /// <summary>
        /// Iterator that yields files directory by directory, in the order the directories appear
        /// in the path list. A directory listed twice is searched twice.
        /// </summary>
        private static IEnumerable<FileInfo> SearchListOfMatchingFiles(string environmentPath, string cadId, MappingFileType? fileTypeFilter = null)
        {
            MappingFileHelper mappingFileHelper = new MappingFileHelper(cadId);
            // Empty segments and directories that do not exist are dropped before any lookup. For
            // example, "C:\a;;C:\missing" yields only C:\a, and only if that directory exists.
            IEnumerable<string> paths = environmentPath.Split(';').Where(p => !string.IsNullOrEmpty(p) && new DirectoryInfo(p).Exists);

            foreach (string path in paths)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);

                // Without a filter, the helper's unfiltered overload decides which files belong to
                // the CAD id.
                List<FileInfo> files = fileTypeFilter.HasValue ? mappingFileHelper.GetFiles(directoryInfo, fileTypeFilter.Value) : mappingFileHelper.GetFiles(directoryInfo);

                foreach (FileInfo file in files)
                {
                    yield return file;
                }
            }
        }

        /// <summary>
        /// Same eager-collection-inside-ExecuteBlock pattern as GetListOfMatchingFiles, but it
        /// returns SolidConverterFileInfo objects.
        /// </summary>
        public static List<SolidConverterFileInfo> GetListOfMatchingFileInfos(this string environmentPath, bool isDebugModeActive, string cadId)
        {
            List<SolidConverterFileInfo> fileInfos = new List<SolidConverterFileInfo>();
            ExecuteBlock(isDebugModeActive, "Getting list of matching file infos", () => fileInfos.AddRange(SearchListOfMatchingFileInfos(environmentPath, cadId)));
            return fileInfos;
        }

        /// <summary>
        /// Uses the same path splitting and existence rule as SearchListOfMatchingFiles.
        /// </summary>
        private static IEnumerable<SolidConverterFileInfo> SearchListOfMatchingFileInfos(string environmentPath, string cadId)
        {
            MappingFileHelper mappingFileHelper = new MappingFileHelper(cadId);
            IEnumerable<string> paths = environmentPath.Split(';').Where(p => !string.IsNullOrEmpty(p) && new DirectoryInfo(p).Exists);

            foreach (string path in paths)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                List<SolidConverterFileInfo> fileInfos = mappingFileHelper.GetFileInfos(directoryInfo);

                foreach (SolidConverterFileInfo fileInfo in fileInfos)
                {
                    yield return fileInfo;
                }
            }
        }

        /// <summary>
        /// Builds a fully described Parameter: the field type comes from the cache, and each flag
        /// is true only when it equals 1. A SortPos of SHRT_MIN means no order and becomes null.
        /// Every value part is converted to the resolved type.
        /// </summary>
        public static Parameter ToParameter(this MappingVal mappingVal)
        {
            FieldTypeInfo fieldInfo = _fieldTypeResolverCache.Convert(mappingVal.sFieldTypeId);

            return new Parameter(mappingVal.sParameterId, fieldInfo.Type)
                {
                    Description = mappingVal.sParameterName,
                    MaxLength = fieldInfo.MaxLength,
                    MaxPrecision = fieldInfo.Precision,
                    UnitName = mappingVal.sUnitName,
                    Category = mappingVal.Category.ToCategory(),
                    MandatoryFlag = mappingVal.MandatoryFlag == 1,
                    HiddenFlag = mappingVal.HiddenFlag == 1,
                    Order = mappingVal.SortPos == MappingConstants.SHRT_MIN ? (int?)null : mappingVal.SortPos,
                    Values = mappingVal.Val.Select(v => v.ToValue(fieldInfo.Type, mappingVal.sParameterId)).ToList()
                };
        }

        /// <summary>
        /// Zero maps to Category._ukn. Any other number is cast without a range check, so a number
        /// with no named member passes through as an unnamed enum value.
        /// </summary>
        public static Category ToCategory(this short category)
        {
            if (category == 0)
            {
                return Category._ukn;
            }

            return (Category)category;
        }

        /// <summary>
        /// A failed conversion is logged as a warning and does not throw. Value then holds whatever
        /// TryConvertValue left in its out argument.
        /// </summary>
        public static ParameterValue ToValue(this KeyValuePair<int, MappingValPart> mappingValPart, Type type, string parameterName)
        {            
            string value = mappingValPart.Value.sVal;
            object parameterValue;
            bool success = value.TryConvertValue(type, out parameterValue);

            if (!success)
            {
                Logger.Warn(string.Format("Error on type conversion for parameter [{0}] with value [{1}] to type [{2}]", parameterName, value, type));
            }

            // Key values are read at positions 0, 1 and 2 of lsKeyVal, so all three must be
            // present.
            return new ParameterValue
                {
                    Index = mappingValPart.Key,
                    Value = parameterValue,
                    KeyValue1 = mappingValPart.Value.lsKeyVal[0],
                    KeyValue2 = mappingValPart.Value.lsKeyVal[1],
                    KeyValue3 = mappingValPart.Value.lsKeyVal[2]
                };
        }

        /// <summary>
        /// Relies on a fixed column layout. Position 0 is the id, 1 the name, 2 the description, 3
        /// the asset id, 4 the tool type, 5 the unit, 6 the class id, 7 the group id and 8 the
        /// timestamp, and only the first value of each is read. Tool type "1" gives
        /// ManufacturingTool and anything else BasicToolSpecification; unit "2" gives Imperial and
        /// anything else Metric. Parameters are all entries whose id is not one of these nine
        /// column ids.
        /// </summary>
        public static Tool ToTool(this List<clrMappingValBase> mappingValues)
        {
            return new Tool
            {
                Id = mappingValues[0].m_Val[0].sVal,
                Name = mappingValues[1].m_Val[0].sVal,
                Description = mappingValues[2].m_Val[0].sVal,
                ToolType = mappingValues[4].m_Val[0].sVal.Equals("1", StringComparison.InvariantCultureIgnoreCase) ? ToolType.ManufacturingTool : ToolType.BasicToolSpecification,
                UnitOfMeasure = mappingValues[5].m_Val[0].sVal.Equals("2", StringComparison.InvariantCultureIgnoreCase) ? UnitOfMeasure.Imperial : UnitOfMeasure.Metric,
                ClassId = mappingValues[6].m_Val[0].sVal,
                GroupId = mappingValues[7].m_Val[0].sVal,
                AssetId = mappingValues[3].m_Val[0].sVal,
                LastChanged = ToLastModified(mappingValues),
                Parameters = mappingValues.AsParallel().AsOrdered().Where(v => !v.m_sParameterId.Equals(MappingConstants.ToolIdColumnParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.NameColumnParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.SecondNameColumnParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.CadIdColumnParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.ToolTypeColumnParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.MetricOrInchColumnParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.DestClassIdParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.DestClassGroupIdParameterId) &&
                                                                               !v.m_sParameterId.Equals(MappingConstants.LastChangeTimestampParameterId))
                                          .Select(ToParameter).ToList()
            };
        }

        /// <summary>
        /// Reads position 8 only, so the list needs at least nine entries. An empty string gives
        /// null.
        /// </summary>
        public static DateTime? ToLastModified(this List<clrMappingValBase> mappingValues)
        {
            DateTime? lastModified = null;
            string lastModifiedString = mappingValues[8].m_Val[0].sVal;

            if (!string.IsNullOrEmpty(lastModifiedString))
            {
                try
                {
                    // Parsed as whole seconds with en-US rules. A non-numeric or out-of-range
                    // value is swallowed by the catch and leaves the result null; for example,
                    // "60" gives one minute after the epoch.
                    int lastModifiedInt = Convert.ToInt32(lastModifiedString, CultureInfo.CreateSpecificCulture("en-US"));
                    lastModified = lastModifiedInt.FromIxvanorTimestamp();
                }
                catch (Exception)
                {
                }
            }

            return lastModified;
        }

        /// <summary>
        /// This overload has no category, flag or sort information, so it fixes them to _ukn,
        /// false, false and null. The description comes from the interface class group fields name.
        /// </summary>
        public static Parameter ToParameter(this clrMappingValBase mappingVal)
        {
            FieldTypeInfo fieldInfo = _fieldTypeResolverCache.Convert(mappingVal.m_sFieldTypeId);

            return new Parameter(mappingVal.m_sParameterId, fieldInfo.Type)
                {
                    Description = mappingVal.m_sInterfaceClassGroupFieldsName,
                    MaxLength = fieldInfo.MaxLength,
                    MaxPrecision = fieldInfo.Precision,
                    UnitName = mappingVal.m_sUnitName,
                    Category = Category._ukn,
                    MandatoryFlag = false,
                    HiddenFlag = false,
                    Order = null,
                    Values = mappingVal.m_Val.Select(v => v.ToValue(fieldInfo.Type, mappingVal.m_sParameterId)).ToList()
                };
        }

        /// <summary>
        /// The string flag depends only on the filter's ValueType. The comparison operator travels
        /// inside the value text, not as a separate field.
        /// </summary>
        public static clrMappingParameterFilter ToClrMappingParameterFilter(this ParameterFilter parameterFilter)
        {
            return new clrMappingParameterFilter
                {
                    m_sParameterId = parameterFilter.Id,
                    m_bString = parameterFilter.IsString(),
                    m_sValValNum = parameterFilter.ToValValNum()
                };
        }

        public static bool IsString(this ParameterFilter parameterFilter)
        {
            return parameterFilter.ValueType == typeof(string);
        }

        /// <summary>
        /// Prefixes the value text with the operator. For example, GreaterThan with a value that
        /// ConvertToString renders as "5" gives "&gt; 5", while Equal gives "5" with no prefix.
        /// </summary>
        public static string ToValValNum(this ParameterFilter parameterFilter)
        {
            return parameterFilter.CompareExpression.ToEquationSign() + parameterFilter.Value.ConvertToString(parameterFilter.ValueType);
        }

        /// <summary>
        /// Operators carry a trailing space so that the value follows after a gap. Equal and any
        /// unlisted member get an empty string, meaning plain equality.
        /// </summary>
        public static string ToEquationSign(this CompareExpression filterExpression)
        {
            switch (filterExpression)
            {
                case CompareExpression.GreaterThan:
                    return "> ";
                case CompareExpression.GreaterThanOrEqual:
                    return ">= ";
                case CompareExpression.SmallerThan:
                    return "< ";
                case CompareExpression.SmallerThanOrEqual:
                    return "<= ";
                case CompareExpression.NotEqualTo:
                    return "<> ";
                default:
                    return string.Empty;
            }
        }

        public static int ToIxvanorTimestamp(this DateTime d)
        {
            // Subtract works on ticks and ignores DateTimeKind, so a UTC value is needed to get
            // UTC seconds. Convert.ToInt32 rounds fractional seconds to the nearest value, with
            // ties going to even. Results beyond the int range throw OverflowException, and dates
            // before the epoch give negative numbers.
            return Convert.ToInt32(d.Subtract(_timestampStartDate).TotalSeconds);
        }

        public static DateTime FromIxvanorTimestamp(this int seconds)
        {
            // Inverse of ToIxvanorTimestamp, and the result is UTC; for example, 3600 gives one
            // hour after the epoch.
            return _timestampStartDate.AddSeconds(seconds);
        }

        public static List<clrListList> ToClrListList(this IEnumerable<ToolListEntry> toolListEntries)
        {
            return toolListEntries.Select(e => new clrListList
                {
                    m_sId = e.EntryId,
                    m_IdType = (short)e.Type,
                    m_sToolNumber = e.ToolNumber,
                    m_sCutTime = e.CuttingTime.HasValue ? Convert.ToString(e.CuttingTime, CultureInfo.CreateSpecificCulture("en-US")) : string.Empty
                }).ToList();
        }

        /// <summary>
        /// Positional layout: only Item2 is read and the keys in Item1 are ignored. The list needs
        /// at least eleven entries.
        /// </summary>
        public static SimpleToolList ToToolList(this List<Tuple<string, string>> listData)
        {
            return new SimpleToolList
                {
                    Id = listData[0].Item2,
                    NcProgramId = listData[1].Item2,
                    WorkpieceDescription = listData[2].Item2,
                    MaterialId = listData[3].Item2,
                    MaterialName = listData[4].Item2,
                    MachineId = listData[5].Item2,
                    MachineName = listData[6].Item2,
                    MachineGroupId = listData[7].Item2,
                    MachineGroupName = listData[8].Item2,
                    PrimaryStateId = listData[9].Item2,
                    SecondaryStateId = listData[10].Item2
                };
        }

        /// <summary>
        /// Positional layout that reads up to index 22, so the list needs at least twenty-three
        /// entries; index 0 is not used. ListPosition is parsed with the current culture, so an
        /// empty string throws FormatException. An unknown type code throws NotSupportedException.
        /// Optional numbers become null when empty.
        /// </summary>
        public static ToolListEntry ToToolListEntry(this List<Tuple<string, string>> listListData)
        {
            return new ToolListEntry
                {
                    ListPosition = Convert.ToInt32(listListData[1].Item2),
                    EntryId = listListData[2].Item2,
                    Type = listListData[3].Item2.ToEntryType(),
                    Quantity = listListData[10].Item2.ToNullableInt(),
                    ToolNumber = listListData[4].Item2,
                    DuploNumber = listListData[5].Item2,
                    TechnologyPosition = listListData[6].Item2.ToNullableInt(),
                    Subroutine = listListData[7].Item2,
                    CuttingEdgePosition = listListData[22].Item2,
                    MagazineLocation = listListData[8].Item2,
                    CuttingTime = listListData[9].Item2.ToNullableDouble(),
                    Spindle = listListData[21].Item2.ToNullableInt(),
                    Value1 = listListData[11].Item2,
                    Value2 = listListData[12].Item2,
                    Value3 = listListData[13].Item2,
                    Value4 = listListData[14].Item2,
                    Value5 = listListData[15].Item2,
                    Value6 = listListData[16].Item2,
                    Value7 = listListData[17].Item2,
                    Value8 = listListData[18].Item2,
                    Value9 = listListData[19].Item2,
                    Value10 = listListData[20].Item2
                };
        }

        /// <summary>
        /// Exact ordinal string comparison: "3" gives Script, while " 3" or "03" throws
        /// NotSupportedException.
        /// </summary>
        private static ToolListEntryType ToEntryType(this string idType)
        {
            if (idType == "1")
            {
                return ToolListEntryType.Machining;
            }
            if (idType == "2")
            {
                return ToolListEntryType.Pallet;
            }
            if (idType == "3")
            {
                return ToolListEntryType.Script;
            }
            if (idType == "4")
            {
                return ToolListEntryType.Station;
            }
            if (idType == "5")
            {
                return ToolListEntryType.Approach;
            }
            throw new NotSupportedException(string.Format("Given IDTYPE '{0}' is not supported!", idType));
        }

        /// <summary>
        /// Null or empty text gives null. Any other text is parsed with en-US rules, so malformed
        /// or whitespace-only input throws FormatException instead of returning null.
        /// </summary>
        public static int? ToNullableInt(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return Convert.ToInt32(value, CultureInfo.CreateSpecificCulture("en-US"));
        }

        /// <summary>
        /// Same null-on-empty rule as ToNullableInt; en-US parsing reads "1.25" as 1.25 on any
        /// machine.
        /// </summary>
        public static decimal? ToNullableDecimal(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return Convert.ToDecimal(value, CultureInfo.CreateSpecificCulture("en-US"));
        }

        /// <summary>
        /// Same null-on-empty rule; "2.5" always parses as 2.5 because the culture is fixed to
        /// en-US.
        /// </summary>
        public static double? ToNullableDouble(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return Convert.ToDouble(value, CultureInfo.CreateSpecificCulture("en-US"));
        }

        /// <summary>
        /// Unlike the positional converters, looks values up by key name, so order does not matter
        /// and a missing key leaves the property null.
        /// </summary>
        public static SystemInfo ToSystemInfo(this List<Tuple<string, string>> systemDataList)
        {
            return new SystemInfo
                {
                    UserId = systemDataList.GetValueOrDefault(SystemDataConstants.UserIdKey),
                    Language = systemDataList.GetValueOrDefault(SystemDataConstants.LanguageKey),
                    DataLanguage = systemDataList.GetValueOrDefault(SystemDataConstants.DataLanguageKey),
                    CadDestination = systemDataList.GetValueOrDefault(SystemDataConstants.ConnectionStringKey),
                    ProviderName = systemDataList.GetValueOrDefault(SystemDataConstants.ProviderNameKey),
                    DataSource = systemDataList.GetValueOrDefault(SystemDataConstants.DataSourceKey),
                    InitialCatalog = systemDataList.GetValueOrDefault(SystemDataConstants.InitialCatalogKey)
                };
        }

        /// <summary>
        /// The first tuple with a matching key wins when keys repeat. Keys are compared with
        /// ordinal, case-sensitive string equality.
        /// </summary>
        private static string GetValueOrDefault(this List<Tuple<string, string>> systemDataList, string key)
        {
            Tuple<string, string> item = systemDataList.FirstOrDefault(e => e.Item1 == key);

            if (item != null)
            {
                return item.Item2;
            }

            return null;
        }

        /// <summary>
        /// Positional layout: positions 0 to 3 hold id, name, group id and group name, and only
        /// Item2 is read.
        /// </summary>
        public static Machine ToMachine(this List<Tuple<string, string>> machineData)
        {
            return new Machine
                {
                    Id = machineData[0].Item2,
                    Name = machineData[1].Item2,
                    GroupId = machineData[2].Item2,
                    GroupName = machineData[3].Item2
                };
        }

        /// <summary>
        /// Produces operators without trailing spaces, and "!=" for NotEqualTo. Unlike
        /// ToEquationSign, Equal gets "==", and an unlisted member throws instead of returning an
        /// empty string.
        /// </summary>
        public static string ToSign(this CompareExpression expression)
        {
            switch (expression)
            {
                case CompareExpression.Equal:
                    return "==";
                case CompareExpression.NotEqualTo:
                    return "!=";
                case CompareExpression.GreaterThan:
                    return ">";
                case CompareExpression.GreaterThanOrEqual:
                    return ">=";
                case CompareExpression.SmallerThan:
                    return "<";
                case CompareExpression.SmallerThanOrEqual:
                    return "<=";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The action always runs, and the stopwatch and trace are used only in debug mode. If the
        /// action throws, the exception propagates and no trace line is written.
        /// </summary>
        private static void ExecuteBlock(bool isDebugModeActive, string actionName, Action action)
        {
            Stopwatch time = new Stopwatch();

            if (isDebugModeActive)
            {
                time.Reset();
                time.Start();
            }

            action();

            if (isDebugModeActive)
            {
                time.Stop();
                // Milliseconds are divided by 1000 and formatted with "F", which uses two decimals
                // in the current culture; for example, 1234 ms is logged as 1.23 seconds.
                Logger.Trace("[{0}] finished after: {1}s", actionName, (time.ElapsedMilliseconds / 1000d).ToString("F"));
            }
        }
    }
}
