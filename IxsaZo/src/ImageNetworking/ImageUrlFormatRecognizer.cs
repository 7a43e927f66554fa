/*
 * Tells whether a URL is a JPEG by a case-insensitive search for ".jpg" or ".jpeg" anywhere in it.
 */
using System;

namespace IxsaZo.ImageNetworking
{
	public class ImageUrlFormatRecognizer
	{

		public bool IsJpeg(string url)
		{
			var sanitized = url.ToLower();
			if (sanitized.Contains(".jpg") || sanitized.Contains(".jpeg"))
			{
				return true;
			}

			return false;
		}
	}
}
