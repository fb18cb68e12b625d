/*
 * An exception type for errors raised in view models, with the usual message and inner-exception
 * constructors plus the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Jalmetor.NovaScope.ViewModel
{
	/// <summary>
	/// A thrown exception inside a view model.
	/// </summary>
	[Serializable]
	public class ViewModelException : Exception
	{
		/// <summary>
		/// Without arguments, the current stack trace becomes the message.
		/// </summary>
		public ViewModelException()
			: this(Environment.StackTrace)
		{ }

		public ViewModelException(string message)
			: this(message, null)
		{ }

		public ViewModelException(string message, Exception? innerException) : base(message, innerException)
		{ }

		[Obsolete("Obsolete")]
		protected ViewModelException(SerializationInfo serializationInfo, StreamingContext streamContext)
			: base(serializationInfo, streamContext)
		{ }
	}
}
