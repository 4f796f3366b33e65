namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// One value of a parameter, with the key values that tell it apart from the others.
    /// </summary>
    public class ParameterValue
    {
        public int Index { get; set; }

        public object Value { get; set; }

        public string KeyValue1 { get; set; }

        public string KeyValue2 { get; set; }

        public string KeyValue3 { get; set; }
    }
}
