/*
 * Declares a single-method contract turning one location string into another string.
 */
namespace Plugin.ImageUpload {
	/// <summary>
	/// IImageProcessor
	/// </summary>
	public interface IImageProcessor
	{
		string Process(string location);
	}
}
