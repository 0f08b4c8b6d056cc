// Stand-in of Android's android.view.inputmethod.InputMethodManager: the soft keyboard's shown/hidden state.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
	public partial class InputMethodManager : Java.Lang.Object
	{
		public bool IsSoftInputShown { get; private set; }

		public bool IsActive() => IsSoftInputShown;

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			bool wasShown = IsSoftInputShown;
			IsSoftInputShown = false;
			return wasShown;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => HideSoftInputFromWindow(windowToken, (HideSoftInputFlags)flags);

		/// <summary>
		/// Any non-null view shows the keyboard here; Android acts only when the view has focus as
		/// the input target.
		/// </summary>
		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			IsSoftInputShown = view != null;
			return IsSoftInputShown;
		}

		public bool ShowSoftInput(View view, int flags) => ShowSoftInput(view, (ShowFlags)flags);

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
		{
			IsSoftInputShown = !IsSoftInputShown;
		}
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}

	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2
	}

	public enum ImeAction
	{
		ImeNull = 0,
		Unspecified = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
		Previous = 7
	}
}
