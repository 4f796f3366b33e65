// Stand-in for the native mapping engine ClrTlsExtWrapper, which can't be had here: the
// exceptions its calls throw, with the getters that the client's catch blocks read.
using System;
using System.Collections.Generic;

namespace ClrTlsExtWrapper
{
    /// <summary>
    /// Holds the engine's exception types.
    /// </summary>
    public static class WrapperException
    {
        /// <summary>
        /// Base of the engine's exceptions: the failed call's message, the kind of failure and the
        /// values it failed on.
        /// </summary>
        public abstract class EngineException : Exception
        {
            private readonly List<string> m_ParamList;

            protected EngineException(string message, Exception innerException, params string[] paramList)
                : base(message, innerException)
            {
                m_ParamList = new List<string>(paramList);
            }

            public string GetErrorMessage()
            {
                return Message;
            }

            /// <summary>
            /// The kind of failure: the type name of the error underneath, or "Engine".
            /// </summary>
            public string GetErrorMode()
            {
                return InnerException != null ? InnerException.GetType().Name : "Engine";
            }

            public string GetInternalMessage()
            {
                return InnerException != null ? InnerException.Message : string.Empty;
            }

            public int GetErrMsgNr()
            {
                return InnerException != null ? InnerException.HResult : HResult;
            }

            public List<string> GetErrMsgParamList()
            {
                return m_ParamList;
            }

            public string GetLastInnerMsg()
            {
                return GetBaseException().Message;
            }
        }

        /// <summary>
        /// The engine and its data don't fit together.
        /// </summary>
        public class CompatibilityException : EngineException
        {
            public CompatibilityException(string message, Exception innerException, params string[] paramList)
                : base(message, innerException, paramList)
            {
            }
        }

        /// <summary>
        /// The settings, the ini file or the data file can't be read at Init.
        /// </summary>
        public class InitializationException : EngineException
        {
            public InitializationException(string message, Exception innerException, params string[] paramList)
                : base(message, innerException, paramList)
            {
            }
        }

        /// <summary>
        /// A call after Init failed on the data file.
        /// </summary>
        public class InternalException : EngineException
        {
            public InternalException(string message, Exception innerException, params string[] paramList)
                : base(message, innerException, paramList)
            {
            }
        }
    }
}
