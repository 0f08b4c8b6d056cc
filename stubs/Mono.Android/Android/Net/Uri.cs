// Stand-in of Android's android.net.Uri: an immutable parsed uri (file://, content://, http(s)://, mailto:...).
using System;

namespace Android.Net
{
	public partial class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

		public static readonly Uri Empty = new Uri("");

		public string Scheme
		{
			get
			{
				int colon = text.IndexOf(':');
				return colon > 0 ? text.Substring(0, colon) : null;
			}
		}

		public string Path
		{
			get
			{
				if (System.Uri.TryCreate(text, UriKind.Absolute, out var u))
					return u.IsFile ? u.LocalPath : System.Uri.UnescapeDataString(u.AbsolutePath);
				return text;
			}
		}

		/// <summary>
		/// For an opaque uri such as mailto: this gives System.Uri's host, the part after the @,
		/// where Android gives null.
		/// </summary>
		public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.Host : null;

		public string LastPathSegment
		{
			get
			{
				var p = Path?.TrimEnd('/');
				return p == null ? null : p.Substring(p.LastIndexOf('/') + 1);
			}
		}

		public override string ToString() => text;

		public override bool Equals(object obj) => obj is Uri u && u.text == text;

		public override int GetHashCode() => text.GetHashCode();
	}
}
