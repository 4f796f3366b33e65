using System;
using System.Collections.Generic;
using IXVANOR.Mapping.Tool.DataContracts.Filters;

namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// Selects tools: their destination class, the parameters to give (all when none is named),
    /// filters on parameter values and, with both ChangedSince and ChangedSinceComparer, the date
    /// of their last change.
    /// </summary>
    public class RequestFilter
    {
        public string ClassId { get; set; }

        public List<string> ParameterIds { get; set; }

        public List<ParameterFilter> ParameterFilters { get; set; }

        public DateTime? ChangedSince { get; set; }

        public CompareExpression? ChangedSinceComparer { get; set; }
    }
}
