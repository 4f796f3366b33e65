using System;
using System.Collections.Concurrent;
using System.Globalization;

namespace IXVANOR.External.Data.Utilities
{
    /// <summary>
    /// Resolves the engine's field type ids, such as "String:40" or "Decimal:10:3": the name of a
    /// System type with an optional maximum length and precision. Each id is resolved once, also
    /// when many threads ask at the same time.
    /// </summary>
    public class FieldTypeResolverCache
    {
        private readonly ConcurrentDictionary<string, Lazy<FieldTypeInfo>> m_Cache = new ConcurrentDictionary<string, Lazy<FieldTypeInfo>>();

        public FieldTypeInfo Convert(string fieldTypeId)
        {
            return m_Cache.GetOrAdd(fieldTypeId, id => new Lazy<FieldTypeInfo>(() => Resolve(id))).Value;
        }

        private static FieldTypeInfo Resolve(string fieldTypeId)
        {
            var parts = fieldTypeId.Split(':');

            return new FieldTypeInfo
                {
                    Type = Type.GetType("System." + parts[0], true),
                    MaxLength = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : (int?)null,
                    Precision = parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : (int?)null
                };
        }
    }
}
