namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    /// <summary>
    /// A machine with its group.
    /// </summary>
    public class Machine
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }
    }
}
