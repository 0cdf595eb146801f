/*
 * Produces the resized or canvased JPEG for one request. It reads the settings from a
 * ResizeConfig, opens the source, applies either a resize or a canvas step, and saves the result
 * at quality 90 to the config's cache path, which it returns. The JPEG encoder is looked up once
 * for the whole process.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using Plugin.ImageUpload.Config;
using Plugin.ImageUpload.Extensions;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Log;

namespace Plugin.ImageUpload
{
	public class ImageProcessor : IImageProcessor
	{
		private static readonly ImageCodecInfo CodecInfo;
		private readonly ResizeConfig _config;

		static ImageProcessor()
		{
			CodecInfo = GetJpegCodecInfo();
		}

		public ImageProcessor(ResizeConfig config)
		{
			_config = config;
		}

		private static ImageCodecInfo GetJpegCodecInfo()
		{
			return ImageCodecInfo.GetImageEncoders().FirstOrDefault(imageCodecInfo => imageCodecInfo.FormatID == ImageFormat.Jpeg.Guid);
		}

		

		public string Process(string location)
		{
			// When no resize, background or trim is requested, the source path is served as is and
			// nothing is cached.
			if (!_config.Resize && !_config.CreateCanvas && !_config.Trim)
				return location;

			EnsureFolderForFileExists(_config.WebServerCacheFile);

			using (var source = location.OpenImage(_config))
			{
				if (source == null)
					return null;

				// The resize step runs when there is no background and the canvas step runs when
				// there is one; when neither runs, the same image object passes through.
				using (var trimmed =_config.Resize && !_config.CreateCanvas ? source.Resize(_config) : source)
				{
					using (var resized = _config.Resize && _config.CreateCanvas ? trimmed.CreateCanvas(_config) : trimmed)
					{
						using (var encoderParameters = GetEncoderParameters())
						{
							try
							{
								resized.Save(_config.WebServerCacheFile, CodecInfo, encoderParameters);
							}
							catch (Exception exception)
							{
								Logging.LogError(Severity.Emergency, "ImageResize Error: {0}", exception.Message);
								// Save failures are logged and null is returned, so the caller
								// moves on to its next source.
								return null; // fail silently
							}

							return _config.WebServerCacheFile;
						}
					}
				}
			}
		}

		private static EncoderParameters GetEncoderParameters(long quality = 90L)
		{
			var parameters = new EncoderParameters(1);
			parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
			return parameters;
		}

		private static void EnsureFolderForFileExists(string path)
		{
			string folder = Path.GetDirectoryName(path);
			if (folder != null && !Directory.Exists(folder))
				Directory.CreateDirectory(folder);
		}
	}
}
