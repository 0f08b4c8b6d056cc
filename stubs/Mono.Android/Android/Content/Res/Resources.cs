// Stand-in of Android's android.content.res.Resources and Configuration: the app's strings, colours, arrays and layouts by id.
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public static Resources System => Instance;

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		public Configuration Configuration { get; } = new Configuration();

		public string GetString(int id) => AppResources.GetString(id);

		public string GetString(int id, params Java.Lang.Object[] formatArgs) => AppResources.Format(GetString(id), formatArgs);

		public Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(GetString(id));

		public string[] GetStringArray(int id) => AppResources.GetStringArray(id);

		public Color GetColor(int id) => new Color(AppResources.GetColor(id));

		public Color GetColor(int id, Theme theme) => GetColor(id);

		public int GetInteger(int id) => AppResources.GetInteger(id);

		public bool GetBoolean(int id) => AppResources.GetBoolean(id);

		public float GetDimension(int id) => AppResources.GetDimension(id) * DisplayMetrics.Density;

		public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

		/// <summary>
		/// Any id gives a new blank Drawable here, while Android loads the resource and throws
		/// NotFoundException for an unknown id.
		/// </summary>
		public Drawable GetDrawable(int id) => new Drawable();

		public Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);

		public string GetResourceName(int id)
		{
			foreach (var kind in new[] { "Id", "Layout", "String", "Color", "Drawable", "Menu", "Array" })
			{
				var name = AppResources.NameOf(kind, id);
				if (name != null)
					return Host.PackageName + ":" + kind.ToLowerInvariant() + "/" + name;
			}
			throw new NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));
		}

		public string GetResourceEntryName(int id)
		{
			var full = GetResourceName(id);
			return full.Substring(full.LastIndexOf('/') + 1);
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			// A name given as type/entry with no defType gives 0 here, while Android reads the
			// type from the name, and defPackage is ignored.
			if (string.IsNullOrEmpty(defType))
				return 0;
			return AppResources.IdOf(char.ToUpperInvariant(defType[0]) + defType.Substring(1), name);
		}

		public partial class Theme : Java.Lang.Object
		{
		}

		public partial class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException() { }

			public NotFoundException(string message) : base(message) { }
		}
	}

	public partial class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2
	}
}
