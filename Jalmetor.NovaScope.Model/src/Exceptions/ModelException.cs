/*
 * Exception type for errors raised in the model layer, offering the standard constructor set:
 * none, a message, a message with an inner exception, and the serialization constructor marked
 * obsolete.
 */
using System;
using System.Runtime.Serialization;

namespace Jalmetor.NovaScope.Model.Exceptions;

[Serializable]
public class ModelException : Exception
{
    public ModelException()
    {
    }

    public ModelException(string message)
        : base(message)
    {
    }

    public ModelException(string message, Exception exception)
        : base(message, exception)
    {
    }

    [Obsolete("Obsolete")]
    protected ModelException(SerializationInfo serializationInfo, StreamingContext streamContext)
        : base(serializationInfo, streamContext)
    {
    }
}
