/*
 * Holds one mapped parameter. Id and Type are fixed by the constructor. Everything else is set
 * afterwards through public setters.
 */
using System;
using System.Collections.Generic;

namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A mapped parameter; its values are of Type.
    /// </summary>
    public class Parameter
    {
        public Parameter(string id, Type type)
        {
            Id = id;
            Type = type;
        }

        public string Id { get; private set; }

        public Type Type { get; private set; }

        public string Description { get; set; }

        public int? MaxLength { get; set; }

        public int? MaxPrecision { get; set; }

        public string UnitName { get; set; }

        public Category Category { get; set; }

        public bool MandatoryFlag { get; set; }

        public bool HiddenFlag { get; set; }

        public int? Order { get; set; }

        /// <summary>
        /// The constructor doesn't create Values, so it stays null until assigned. The example
        /// loops over it directly.
        /// </summary>
        public List<ParameterValue> Values { get; set; }
    }
}
