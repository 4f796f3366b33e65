// Stand-in for the native mapping engine ClrTlsExtWrapper, which can't be had here: the records
// that its calls fill and take.
using System.Collections.Generic;

namespace ClrTlsExtWrapper
{
    /// <summary>
    /// One value of a parameter with its key values (for example the cutting edge it belongs to).
    /// </summary>
    public class MappingValPart
    {
        public string sVal;
        public List<string> lsKeyVal = new List<string>();
    }

    /// <summary>
    /// A mapped parameter of the loaded entry, with its values by index.
    /// </summary>
    public class MappingVal
    {
        public string sParameterId;
        public string sParameterName;
        public string sFieldTypeId;
        public string sUnitName;
        public short Category;
        public short MandatoryFlag;
        public short HiddenFlag;
        public short SortPos;
        public Dictionary<int, MappingValPart> Val = new Dictionary<int, MappingValPart>();
    }

    /// <summary>
    /// One column of a row that GetToolListByDestClass gives, with its values by index.
    /// </summary>
    public class clrMappingValBase
    {
        public string m_sParameterId;
        public string m_sInterfaceClassGroupFieldsName;
        public string m_sFieldTypeId;
        public string m_sUnitName;
        public Dictionary<int, MappingValPart> m_Val = new Dictionary<int, MappingValPart>();
    }

    /// <summary>
    /// A filter on a parameter: m_sValValNum is a sign ("> ", ">= ", "&lt; ", "&lt;= ", "&lt;&gt; ",
    /// none for equal) and a value, compared as text when m_bString is set, else as numbers.
    /// </summary>
    public class clrMappingParameterFilter
    {
        public string m_sParameterId;
        public bool m_bString;
        public string m_sValValNum;
    }

    /// <summary>
    /// An entry sent to UpSertList.
    /// </summary>
    public class clrListList
    {
        public string m_sId;
        public short m_IdType;
        public string m_sToolNumber;
        public string m_sCutTime;
    }
}
