namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// One failure of a validation: the property that failed and why.
    /// </summary>
    public class ValidationFailure
    {
        public ValidationFailure(string propertyName, string errorMessage)
        {
            PropertyName = propertyName;
            ErrorMessage = errorMessage;
        }

        public string PropertyName { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
