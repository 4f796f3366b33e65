using System;
using System.Linq;

namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// Data failed the client side validation; the message names each failure.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(ValidationResult validationResult)
            : base("Validation failed: " + string.Join("; ", validationResult.Errors.Select(e => e.PropertyName + ": " + e.ErrorMessage)))
        {
            ValidationResult = validationResult;
        }

        public ValidationResult ValidationResult { get; private set; }
    }
}
