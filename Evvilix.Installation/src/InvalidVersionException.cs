/*
 * Exception that Prerequisites throws when the running .NET runtime fails its minimum version
 * check; it adds only the standard constructors.
 */
using System;

namespace Evvilix.Installation
{
	[Serializable()]
	public class InvalidVersionException : Exception
	{	
		public InvalidVersionException() : base() 
		{
		}

		public InvalidVersionException(String message) : base(message) 
		{
		}
		public InvalidVersionException(String message, Exception innerException): 
			base(message, innerException) 
		{
		}
	}
}
