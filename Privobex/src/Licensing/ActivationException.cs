/*
 * A LicensingException subtype with the four usual exception constructors; the protected
 * SerializationInfo constructor lets [Serializable] instances be rebuilt when deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Privobex.Licensing
{
	[Serializable]
	public class ActivationException : LicensingException
	{
		public ActivationException()
		{
		}

		public ActivationException(string message)
			: base(message)
		{
		}

		public ActivationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected ActivationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
