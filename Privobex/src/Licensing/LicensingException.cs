/*
 * An exception for licensing failures, with the usual constructors, including the serialization
 * one that the Serializable attribute relies on.
 */
using System;
using System.Runtime.Serialization;

namespace Privobex.Licensing
{
	[Serializable]
	public class LicensingException : Exception
	{
		public LicensingException()
		{
		}

		public LicensingException(string message)
			: base(message)
		{
		}

		public LicensingException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected LicensingException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
