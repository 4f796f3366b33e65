using System;

namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// The data service could not connect, or a call came before a working Connect.
    /// </summary>
    public class InitializationException : Exception
    {
        public InitializationException()
        {
        }

        public InitializationException(string message)
            : base(message)
        {
        }
    }
}
