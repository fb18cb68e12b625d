using System;
using System.Runtime.Serialization;

namespace Jalmetor.Algorithms.ModelFlow
{
    /// <summary>
    /// Exceptions thrown by Jalmetor.Algorithms.ModelFlow
    /// </summary>
    [Serializable]
    public class ModelFlowException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ModelFlowException() { }
        
        /// <summary>
        /// Constructor including message
        /// </summary>
        public ModelFlowException(string exceptionMessage) : base(exceptionMessage) { }

        /// <summary>
        /// Constructor including message and innerException
        /// </summary>
        public ModelFlowException(string exceptionMessage, Exception innerException)
        : base(exceptionMessage, innerException) { }

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        protected ModelFlowException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext) { }
    }
}
