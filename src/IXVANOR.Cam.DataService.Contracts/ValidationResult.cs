using System.Collections.Generic;

namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// The failures found by a validation.
    /// </summary>
    public class ValidationResult
    {
        public List<ValidationFailure> Errors { get; } = new List<ValidationFailure>();

        public bool ContainsErrors { get; set; }
    }
}
