using System;

namespace IXVANOR.External.Data.Utilities
{
    /// <summary>
    /// A resolved field type: its type, maximum length and precision, where given.
    /// </summary>
    public class FieldTypeInfo
    {
        public Type Type { get; set; }

        public int? MaxLength { get; set; }

        public int? Precision { get; set; }
    }
}
