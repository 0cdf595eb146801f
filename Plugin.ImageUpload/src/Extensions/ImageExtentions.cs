/*
 * GDI+ helpers that load an image file into a 72-dpi bitmap, scale it to fit the box from a
 * ResizeConfig, and centre it on a background-filled canvas of exactly that size. Resize and
 * CreateCanvas share CalculateImageSize for the scaled size, and GetGraphics sets high-quality
 * SourceCopy drawing. OpenImage returns null for a missing, unreadable or undecodable file.
 * CreateCanvas disposes the bitmap it receives, while Resize leaves its input alive for the caller
 * to dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Plugin.ImageUpload.Config;
using Plugin.ImageUpload.Exceptions;
using Evvilix.Sys.Lib.Log;

namespace Plugin.ImageUpload.Extensions
{
	/// <summary>
	/// ImageExtentions
	/// </summary>
	public static class ImageExtentions
	{
		/// <summary>
		/// Create results frame
		/// </summary>
		/// <param name="image"></param>
		/// <param name="config"></param>
		/// <returns></returns>
		public static Bitmap CreateCanvas(this Bitmap image, ResizeConfig config)
		{
			// In these cases the input is returned as is and is not disposed.
			if (image.Width == 0 || image.Height == 0 || config.FillFrame)
			{return image;}

			var bitMap = new Bitmap(config.Width, config.Height, PixelFormat.Format32bppArgb);
			bitMap.SetResolution(72, 72);
			using (var graphics = GetGraphics(bitMap))
			{
				// Fills the whole frame so any area the image leaves uncovered shows
				// config.Background.
				graphics.FillRectangle(new SolidBrush(config.Background), 0, 0, config.Width, config.Height);
				int positionX = 0;
				int positionY = 0;
				var size = CalculateImageSize(image, config);
				// Centres the image using integer halves. For example, a 100x100 image in a
				// 200x100 frame sits at x 50, y 0, and an odd gap puts the extra pixel right or
				// below.
				if (config.Width >= size.Width || (config.FillFrame && config.Width <= size.Width)) {
					var emptyWidth = config.Width - size.Width;
					positionX = emptyWidth / 2;
				}
				if (config.Height >= size.Height || (config.FillFrame && config.Height <= size.Height)) {
					var emptyHeight = config.Height - size.Height;
					positionY = emptyHeight / 2;
				}
				graphics.DrawImage(image, positionX, positionY, size.Width, size.Height);
			}
			// The source is disposed here, so callers must use only the returned bitmap.
			image.Dispose();
			return bitMap;
		}

		/// <summary>
		/// Open image as bitmap
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="config"></param>
		/// <returns></returns>
		public static Bitmap OpenImage(this string filePath, ResizeConfig config = null)
		{
			if (File.Exists(filePath))
			using (var stream = CreateFileStream(filePath)){
				if (stream.CanRead) {
					try {
						// Copies the pixels into a new Bitmap so the file stream can close.
						// Drawing over the cleared background replaces transparent areas with that
						// colour, which is white when no config is given.
						using (var img = Image.FromStream(stream, false, false)) {
							var image = new Bitmap(img.Width, img.Height);
							using (var g   = Graphics.FromImage(image)) {
							image.SetResolution(72, 72);
							g.Clear(config?.Background ??Color.White);
							g.DrawImage(img, 0, 0, img.Width, img.Height);
							}
							return image;
					}
					}
						catch(Exception exception) {
							// Decoding errors are logged and fall through to return null.
							Logging.LogError(Severity.Error , "Could not resize image {0}. {1}", filePath, exception.Message);
					}
				}
			}
			return null;
		}

		private static FileStream CreateFileStream(string filePath)
		{
			// FileShare.ReadWrite lets the file open even while another handle is writing to it.
			return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public static Bitmap Resize(this Bitmap imgToResize, ResizeConfig config)
		{
			// A zero width or height in the config returns the input itself, not a copy.
			if (config.Width == 0 || config.Height == 0)
			{ return imgToResize; }

			var newSize = CalculateImageSize(imgToResize, config);

			var bitMap = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format32bppArgb );
			bitMap.SetResolution(72, 72);
			using (var imgGraphics = GetGraphics(bitMap))
			using (var imgAttributes = new ImageAttributes()){
				// Mirrored edge tiling keeps the bicubic filter from blending border pixels with
				// empty space.
				imgAttributes.SetWrapMode(WrapMode.TileFlipXY);

				var drawingRect = new Rectangle(new Point(0, 0), newSize);

				imgGraphics.DrawImage(imgToResize,
					drawingRect, 
					0, 0, imgToResize.Width, imgToResize.Height, GraphicsUnit.Pixel, imgAttributes);
			}
			return bitMap;
		}

		private static Size CalculateImageSize(Image image, ResizeConfig config) {
			int width = image.Width;
			int height = image.Height;
            var boundBox = new Size(config.Width, config.Height);

			// Fit mode takes the smaller ratio. For example, 400x200 into a 100x100 box gives
			// ratioX 0.25 and ratioY 0.5, so the result is 100x50. Capping at 1 keeps small images
			// from being enlarged.
			var ratioX = (float)boundBox.Width / width;
			var ratioY = (float)boundBox.Height / height;
			var ratio = ratioY < ratioX ? ratioY : ratioX;
			// In fill mode a square box takes the larger ratio: 400x200 becomes 200x100. The ratio
			// is reset to 1 when either scaled side would exceed the original.
			if (config.FillFrame) {
				if (boundBox.Width > boundBox.Height) {
					ratio = width*ratioX < image.Width ? ratioX : 1f;
				}else if (boundBox.Width < boundBox.Height) {
					ratio = height*ratioY < image.Height ? ratioY : 1f;
				}else if (boundBox.Width == boundBox.Height) {
					ratio = ratioY < ratioX ? ratioX : ratioY ;
					if (height * ratioY > image.Height || width * ratioX > image.Width)
					{ ratio = 1f; }
				}
			}
			else if (ratio > 1f)
			{ratio = 1f;}

			// Floor truncates, so sizes can come out one pixel short of the box.
			var newWidth = (int)Math.Floor(width * ratio);
			var newHeight = (int)Math.Floor(height * ratio);
			return new Size(newWidth, newHeight); ;
		}

		private static Graphics GetGraphics(Image image)
		{
			var imgGraphics = Graphics.FromImage(image);
			imgGraphics.CompositingMode = CompositingMode.SourceCopy;
			imgGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			imgGraphics.SmoothingMode = SmoothingMode.HighQuality; 
			imgGraphics.CompositingQuality = CompositingQuality.HighQuality;
			imgGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
			return imgGraphics;
		}
	}
}
