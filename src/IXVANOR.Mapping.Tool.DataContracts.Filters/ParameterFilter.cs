using System;

namespace IXVANOR.Mapping.Tool.DataContracts.Filters
{
    /// <summary>
    /// Keeps the tools whose parameter Id has a value that compares true with Value, a value of
    /// ValueType; text compares as text, anything else as a number.
    /// </summary>
    public class ParameterFilter
    {
        public string Id { get; set; }

        public CompareExpression CompareExpression { get; set; }

        public object Value { get; set; }

        public Type ValueType { get; set; }
    }
}
