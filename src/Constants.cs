/*
 * Groups string constants used as lookup keys (column parameter ids, list and entry data keys, and
 * system data keys) plus one numeric bound. Because they are compile-time constants, each value is
 * copied into the code that uses it, so changing one means rebuilding that code.
 */
namespace IXVANOR.Cam.DataService.ALTABEX
{
	/// <summary>
	/// The class is static and internal, so it holds no state and is visible only inside its own
	/// assembly.
	/// </summary>
	internal static class Constants
	{
		internal static class MappingConstants
		{
            /// <summary>
            /// Every column parameter id starts with an underscore, which keeps them apart from the
            /// upper-case list and entry keys below.
            /// </summary>
            public const string ToolIdColumnParameterId = "_Id";
            public const string NameColumnParameterId = "_Name";
            public const string SecondNameColumnParameterId = "_Name2";
            public const string CadIdColumnParameterId = "_CadId";
            public const string ToolTypeColumnParameterId = "_ToolType";
            public const string MetricOrInchColumnParameterId = "_MetricOrInch";
            public const string DestClassIdParameterId = "_DestClassId";
            public const string DestClassGroupIdParameterId = "_DestClassGroupId";
            public const string LastChangeTimestampParameterId = "_LastChangeTimestamp";

			public const string ListDataListIdKey = "LISTID";
			public const string ListDataNcProgramKey = "NCPROGRAM";
			public const string ListDataPartNameKey = "PARTNAME";
			public const string ListDataMaterialIdKey = "MATERIALID";
			public const string ListDataMaterialNameKey = "MATERIALNAME";
			public const string ListDataMachineIdKey = "MACHINEID";
			public const string ListDataMachineNameKey = "MACHINENAME";
			public const string ListDataMachineGroupIdKey = "MACHINEGROUPID";
			public const string ListDataMachineGroupNameKey = "MACHINEGROUPNAME";
			public const string ListDataPrimaryStateKey = "STATEID1";
			public const string ListDataSecondaryStateKey = "STATEID2";
			/// <summary>
			/// This holds the same string as ListDataListIdKey, so both constants address one and
			/// the same key.
			/// </summary>
			public const string ListIdKey = "LISTID";
			public const string ListPositionKey = "LISTLISTPOS";
			public const string EntryIdKey = "ID";
			public const string EntryTypeKey = "IDTYPE";
			public const string ToolNumberKey = "TOOLNUMBER";
			public const string DuploNumberKey = "DUPLONUMBER";
			public const string TechnoPositionKey = "TECHNOPOS";
			public const string SubroutineKey = "SUBROUTINE";
			public const string MagazineKey = "MAGAZINE";
			public const string CuttingTimeKey = "CUTTIME";
			public const string QuantityKey = "QUANTITY";
			/// <summary>
			/// VALUE1 through VALUE10 form a numbered series of ten keys, each constant name
			/// matching its value.
			/// </summary>
			public const string Value1Key = "VALUE1";
			public const string Value2Key = "VALUE2";
			public const string Value3Key = "VALUE3";
			public const string Value4Key = "VALUE4";
			public const string Value5Key = "VALUE5";
			public const string Value6Key = "VALUE6";
			public const string Value7Key = "VALUE7";
			public const string Value8Key = "VALUE8";
			public const string Value9Key = "VALUE9";
			public const string Value10Key = "VALUE10";
			public const string SpindleKey = "SPINDLE";
			public const string CuttingPositionKey = "CUTPOSITION";

			/// <summary>
			/// This equals short.MinValue, -32768, the lowest value a 16-bit signed short can hold.
			/// </summary>
			public const short SHRT_MIN = -32768;
		}

		/// <summary>
		/// These keys use mixed case, unlike the upper-case list keys above, and lookups must match
		/// that spelling exactly. DatabaseServerNameKey's value is DBServerName, not its constant
		/// name.
		/// </summary>
		internal static class SystemDataConstants
		{
			public const string UserIdKey = "UserId";
			public const string LanguageKey = "Language";
			public const string DataLanguageKey = "DataLang";
			public const string ComputerNameKey = "ComputerName";
			public const string ConnectionStringKey = "ConnectionString";
			public const string ProviderNameKey = "ProviderName";
			public const string DataSourceKey = "DataSource";
			public const string InitialCatalogKey = "InitialCatalog";
			public const string DatabaseServerNameKey = "DBServerName";
		}
	}
}
