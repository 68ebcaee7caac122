// Stand-in for BTG.Common's string extension methods.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BTG.Common
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Turns base64 text of gzip bytes back into the UTF-8 text it was made from.
		/// </summary>
		public static string Unzip(this string value)
		{
			using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(value)), CompressionMode.Decompress);
			using var reader = new StreamReader(gzip, Encoding.UTF8);
			return reader.ReadToEnd();
		}
	}
}
