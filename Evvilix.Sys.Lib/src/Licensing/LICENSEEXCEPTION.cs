/*
 * Exception raised by license loading when decryption and signature checking yields no data;
 * standard constructors let callers add a message or an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Evvilix.Sys.Lib.Licensing
{
	/// <summary>
	/// License Exception
	/// </summary>
	[Serializable]
	public class LicenseException : Exception
	{
		public LicenseException() :base()
		{
		
		}
		public LicenseException(string message) : base(message)
		{
		
		}
		public LicenseException(string message,  Exception innerException) : base(message, innerException) 
		{
		
		}

		/// <summary>
		/// Lets the runtime rebuild a serialized instance of this [Serializable] exception.
		/// </summary>
		protected LicenseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
