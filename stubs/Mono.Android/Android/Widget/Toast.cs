// Stand-in of Android's android.widget.Toast: showing a toast adds its text to the host's toast list.
using Android.Content;

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public partial class Toast : Java.Lang.Object
	{
		public Toast(Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }

		public string Text { get; private set; }

		public ToastLength Duration { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(context) { Text = text ?? string.Empty, Duration = duration };
		}

		public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration)
		{
			return MakeText(context, text != null ? text.ToString() : string.Empty, duration);
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return MakeText(context, context.GetString(resId), duration);
		}

		public void SetText(string s) { Text = s ?? string.Empty; }

		public void SetText(int resId) { Text = Context.GetString(resId); }

		public void Show()
		{
			lock (Android.App.Host.Toasts)
				Android.App.Host.Toasts.Add(Text);
		}

		/// <summary>
		/// Android's cancel hides the toast; here it does nothing, and the text stays in
		/// Host.Toasts.
		/// </summary>
		public void Cancel() { }
	}
}
