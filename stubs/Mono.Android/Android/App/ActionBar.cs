// Stand-in of Android's android.app.ActionBar: the title bar of an activity, keeping its title, icon and home-button settings.
using Android.Graphics.Drawables;

namespace Android.App
{
	public partial class ActionBar : Java.Lang.Object
	{
		readonly Activity activity;

		internal ActionBar(Activity activity)
		{
			this.activity = activity;
		}

		public string Title
		{
			get { return activity.Title; }
			set { activity.Title = value; }
		}

		public string Subtitle { get; set; }

		public bool IsShowing { get; private set; } = true;

		public bool DisplayHomeAsUpEnabled { get; private set; }

		public bool HomeButtonEnabled { get; private set; }

		public int IconResource { get; private set; }

		public void SetTitle(int resId) { Title = activity.GetString(resId); }

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { DisplayHomeAsUpEnabled = showHomeAsUp; }

		public void SetHomeButtonEnabled(bool enabled) { HomeButtonEnabled = enabled; }

		/// <summary>
		/// Empty here, like the drawable icon and background setters; on Android these change what
		/// the bar shows.
		/// </summary>
		public void SetDisplayShowHomeEnabled(bool showHome) { }

		public void SetDisplayShowTitleEnabled(bool showTitle) { }

		public void SetIcon(int resId) { IconResource = resId; }

		public void SetIcon(Drawable icon) { }

		public void SetBackgroundDrawable(Drawable d) { }

		public void Show() { IsShowing = true; }

		public void Hide() { IsShowing = false; }
	}
}
