// Stand-in of Android's android.graphics.Bitmap and BitmapFactory: a width x height ARGB pixel array.
using System;
using System.IO;

namespace Android.Graphics
{
	public partial class Bitmap : Java.Lang.Object
	{
		int[] pixels;

		Bitmap(int width, int height, Config config)
		{
			Width = width;
			Height = height;
			BitmapConfig = config;
			pixels = new int[Math.Max(0, width) * Math.Max(0, height)];
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public Config BitmapConfig { get; private set; }

		public bool IsRecycled { get; private set; }

		/// <summary>
		/// Counts four bytes per pixel for every config, while Android counts two for Rgb565 and
		/// one for Alpha8.
		/// </summary>
		public int ByteCount => pixels.Length * 4;

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			return new Bitmap(width, height, config);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var dst = CreateBitmap(dstWidth, dstHeight, src.BitmapConfig);
			// filter is ignored and each pixel is taken by nearest-neighbour sampling: scaling
			// width 4 to 2 takes source columns 0 and 2.
			for (int y = 0; y < dstHeight; y++)
				for (int x = 0; x < dstWidth; x++)
					dst.pixels[y * dstWidth + x] = src.pixels[(y * src.Height / dstHeight) * src.Width + x * src.Width / dstWidth];
			return dst;
		}

		public int GetPixel(int x, int y) => pixels[y * Width + x];

		public void SetPixel(int x, int y, int color) { pixels[y * Width + x] = color; }

		public void SetPixels(int[] colors, int offset, int stride, int x, int y, int width, int height)
		{
			for (int row = 0; row < height; row++)
				Array.Copy(colors, offset + row * stride, pixels, (y + row) * Width + x, width);
		}

		public void GetPixels(int[] colors, int offset, int stride, int x, int y, int width, int height)
		{
			for (int row = 0; row < height; row++)
				Array.Copy(pixels, (y + row) * Width + x, colors, offset + row * stride, width);
		}

		public void EraseColor(int color)
		{
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = color;
		}

		/// <summary>
		/// Only sets the flag, so pixels stay usable, while Android frees them and later pixel
		/// access throws.
		/// </summary>
		public void Recycle() { IsRecycled = true; }

		internal static Bitmap FromSize(int width, int height) => new Bitmap(width, height, Config.Argb8888);

		public sealed partial class Config : Java.Lang.Object
		{
			readonly string name;

			Config(string name) { this.name = name; }

			public static readonly Config Alpha8 = new Config("ALPHA_8");
			public static readonly Config Argb4444 = new Config("ARGB_4444");
			public static readonly Config Argb8888 = new Config("ARGB_8888");
			public static readonly Config Rgb565 = new Config("RGB_565");

			public override string ToString() => name;
		}

		public enum CompressFormat
		{
			Jpeg,
			Png,
			Webp,
		}
	}

	// Reads only the picture's size (PNG, JPEG, GIF, BMP headers); the pixels stay blank.
	public static partial class BitmapFactory
	{
		public partial class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; } = 1;
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (string.IsNullOrEmpty(pathName) || !File.Exists(pathName))
				return null;
			return DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length, opts);
		}

		public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			if (stream == null)
				return null;
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			var data = ms.ToArray();
			return DecodeByteArray(data, 0, data.Length, opts);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			int w, h;
			string mime;
			if (data == null || !ReadSize(data, offset, length, out w, out h, out mime))
				return null;
			// The sample size is used as given, while Android rounds it down to a power of two, so
			// 3 acts as 2 there.
			int sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
			w = Math.Max(1, w / sample);
			h = Math.Max(1, h / sample);
			if (opts != null)
			{
				opts.OutWidth = w;
				opts.OutHeight = h;
				opts.OutMimeType = mime;
				if (opts.InJustDecodeBounds)
					return null;
			}
			return Bitmap.FromSize(w, h);
		}

		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => DecodeResource(res, id, null);

		/// <summary>
		/// Every id decodes to a 1x1 bitmap with no MIME type here, while Android decodes the
		/// resource's real image.
		/// </summary>
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
		{
			if (opts != null)
			{
				opts.OutWidth = 1;
				opts.OutHeight = 1;
				if (opts.InJustDecodeBounds)
					return null;
			}
			return Bitmap.FromSize(1, 1);
		}

		static int BE16(byte[] d, int i) => (d[i] << 8) | d[i + 1];
		static int LE16(byte[] d, int i) => d[i] | (d[i + 1] << 8);
		static int BE32(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
		static int LE32(byte[] d, int i) => d[i] | (d[i + 1] << 8) | (d[i + 2] << 16) | (d[i + 3] << 24);

		static bool ReadSize(byte[] d, int o, int len, out int w, out int h, out string mime)
		{
			w = h = 0;
			mime = null;
			int end = Math.Min(d.Length, o + len);
			if (end - o >= 24 && d[o] == 0x89 && d[o + 1] == (byte)'P' && d[o + 2] == (byte)'N' && d[o + 3] == (byte)'G')
			{
				w = BE32(d, o + 16);
				h = BE32(d, o + 20);
				mime = "image/png";
				return true;
			}
			if (end - o >= 10 && d[o] == (byte)'G' && d[o + 1] == (byte)'I' && d[o + 2] == (byte)'F')
			{
				w = LE16(d, o + 6);
				h = LE16(d, o + 8);
				mime = "image/gif";
				return true;
			}
			if (end - o >= 26 && d[o] == (byte)'B' && d[o + 1] == (byte)'M')
			{
				w = LE32(d, o + 18);
				h = Math.Abs(LE32(d, o + 22));
				mime = "image/bmp";
				return true;
			}
			if (end - o >= 4 && d[o] == 0xFF && d[o + 1] == 0xD8)
			{
				int i = o + 2;
				while (i + 9 < end)
				{
					if (d[i] != 0xFF) { i++; continue; }
					int marker = d[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = BE16(d, i + 5);
						w = BE16(d, i + 7);
						mime = "image/jpeg";
						return true;
					}
					i += 2 + BE16(d, i + 2);
				}
			}
			return false;
		}
	}
}
