using System;

namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// A call of the data service failed; the details are logged.
    /// </summary>
    public class InternalDataServiceException : Exception
    {
        public InternalDataServiceException(string message)
            : base(message)
        {
        }
    }
}
