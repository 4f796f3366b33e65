using System.Collections.Generic;

namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A tool list's header as mapped parameters.
    /// </summary>
    public class MappedToolList
    {
        public string Id { get; set; }

        public string ClassId { get; set; }

        public string GroupId { get; set; }

        public List<Parameter> Parameters { get; set; }
    }
}
