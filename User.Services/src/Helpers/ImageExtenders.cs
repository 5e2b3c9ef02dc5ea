/*
 * Shrinks image bytes to fit a size limit, re-encoding as PNG only when shrinking is needed and
 * otherwise returning the same input array. ResizeImageIfRequired decodes with SkiaSharp, asks
 * needToResize for the target size, and returns null with a logged error on any decode, resize or
 * encode failure.
 */
using System.Drawing;
using SkiaSharp;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace User.Services.Helpers;

internal static class ImageExtenders
{
	public static Byte[]? ResizeImageIfRequired(this Byte[] source, Size maxSize, ILogger logger)
	{
		try
		{
			using SKMemoryStream ms = new (source);
			using SKBitmap img = SKBitmap.Decode(ms);

			if (img == null)
			{
				logger.LogError("Can't decode image");
				return null;
			}

			var resizeRequired = needToResize(img, maxSize, out var newSize);

			if (!resizeRequired) return source;

			var newImg = img.Resize(new SKImageInfo(newSize.Width, newSize.Height), SKFilterQuality.High);

			try
			{
				if (newImg == null)
				{
					logger.LogError("Can't resize image");
					return null;
				}

				// get as a PNG
				using SKImage? thumb = SKImage.FromBitmap(newImg);
				using MemoryStream dest = new ();

				thumb.Encode(SKEncodedImageFormat.Png, quality: 90).SaveTo(dest);
				return dest.ToArray();
			}
			finally
			{
				// The resized bitmap sits outside any using, so it is disposed here, also on the
				// null-return path.
				newImg?.Dispose();
			}
		}
		catch (Exception x)
		{
			logger.LogError("Can't resize image: {0}", x.Message);
			return null;
		}
	}

	private static Boolean needToResize(SKBitmap img, Size thumbSize, out Size newSize)
	{
		newSize = new (img.Width, img.Height);

		// исходное изображение было в полноценном формате (ландшафтный), оставляем только ширину
		if (img.Width >= img.Height)
		{
			// Both sides are checked against the width bound only; with width 500, 2000x1000
			// becomes 500x250.
			if (img.Width <= thumbSize.Width && img.Height <= thumbSize.Width) return false;

			var aspectRatio = Convert.ToDouble(img.Width) / Convert.ToDouble(img.Height);
			newSize = thumbSize;
			newSize.Height = (Int32)(thumbSize.Width / aspectRatio);
		}
		// исходное изображение в портретном формате, оставляем только высоту
		else
		{
			if (img.Width <= thumbSize.Width && img.Height <= thumbSize.Width) return false;

			var aspectRatio = Convert.ToDouble(img.Height) / Convert.ToDouble(img.Width);
			// Portrait images get the width bound as their height: 1000x2000 with width 500
			// becomes 250x500.
			newSize = new ((Int32)(thumbSize.Width / aspectRatio), thumbSize.Width);
		}

		return true;
	}
}
