/*
 * Defines a plain exception type whose only constructor passes a message to Exception.
 */
namespace Plugin.ImageUpload.Exceptions
{
	using System;

	public class ImageResizerException : Exception
	{

		public ImageResizerException(string message)
			: base(message)
		{
		}
	}
}
