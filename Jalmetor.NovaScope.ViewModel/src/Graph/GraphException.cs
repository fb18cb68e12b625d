using System;
using System.Runtime.Serialization;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphException class. (Obsolete).
/// </summary>
[Serializable]
public class GraphException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphException"/> class.
    /// </summary>
    public GraphException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphException"/> class.
    /// </summary>
    /// <param name="message">The error message. </param>
    public GraphException(string message)
        : base(
            message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="exception">The inner exception.</param>
    public GraphException(string message, Exception exception)
        : base(message, exception)
    {
    }

    /// <summary>
    /// Kept only for binary serialization, which .NET 8 marks obsolete; the attribute silences the
    /// warning on this constructor.
    /// </summary>
    [Obsolete("Obsolete")]
    protected GraphException(SerializationInfo serializationInfo, StreamingContext streamContext)
        : base (serializationInfo, streamContext)
    {
    }
}
