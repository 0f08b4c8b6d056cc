// Stand-in of Android's android.view.Window, WindowManager and Display: window flags and modes are kept, nothing is drawn.
using System;
using Android.Content;

namespace Android.Views
{
	public partial class Window : Java.Lang.Object
	{
		public Window(Context context)
		{
			Context = context;
			Attributes = new WindowManagerLayoutParams();
		}

		public Context Context { get; private set; }

		public View DecorView { get; private set; }

		internal void SetContent(View view) { DecorView = view; }

		public WindowManagerFlags Flags { get; private set; }

		public SoftInput SoftInputMode { get; private set; }

		public WindowManagerLayoutParams Attributes { get; set; }

		public WindowFeatures Features { get; private set; }

		/// <summary>
		/// Only this Flags property changes and Attributes.Flags stays as it was, unlike Android,
		/// where SetFlags, AddFlags and ClearFlags write the window attributes' flags.
		/// </summary>
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
			Flags = (Flags & ~mask) | (flags & mask);
		}

		public void AddFlags(WindowManagerFlags flags) { Flags |= flags; }

		public void ClearFlags(WindowManagerFlags flags) { Flags &= ~flags; }

		public void SetSoftInputMode(SoftInput mode) { SoftInputMode = mode; }

		public bool RequestFeature(WindowFeatures featureId)
		{
			Features |= featureId;
			return true;
		}

		/// <summary>
		/// Does nothing in this stub, unlike Android, which stores the width and height in the
		/// window attributes.
		/// </summary>
		public void SetLayout(int width, int height) { }

		public View CurrentFocus => DecorView?.FindFocus();
	}

	public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

		public float ScreenBrightness { get; set; } = -1f;

		public SoftInput SoftInputMode { get; set; }

		public WindowManagerFlags Flags { get; set; }
	}

	[Flags]
	public enum WindowManagerFlags
	{
		AllowLockWhileScreenOn = 1,
		DimBehind = 2,
		BlurBehind = 4,
		NotFocusable = 8,
		NotTouchable = 16,
		NotTouchModal = 32,
		KeepScreenOn = 128,
		LayoutInScreen = 256,
		LayoutNoLimits = 512,
		Fullscreen = 1024,
		ForceNotFullscreen = 2048,
		Secure = 8192,
		AltFocusableIm = 131072,
		ShowWhenLocked = 524288,
		TurnScreenOn = 2097152,
		DismissKeyguard = 4194304
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		StateUnchanged = 1,
		StateHidden = 2,
		StateAlwaysHidden = 3,
		StateVisible = 4,
		StateAlwaysVisible = 5,
		AdjustResize = 16,
		AdjustPan = 32,
		AdjustNothing = 48
	}

	[Flags]
	public enum WindowFeatures
	{
		OptionsPanel = 0,
		NoTitle = 1,
		Progress = 2,
		LeftIcon = 3,
		RightIcon = 4,
		IndeterminateProgress = 5,
		ContextMenu = 6,
		CustomTitle = 7,
		ActionBar = 8,
		ActionBarOverlay = 9,
		ActionModeOverlay = 10
	}

	public partial interface IWindowManager : IViewManager
	{
		Display DefaultDisplay { get; }
	}

	public partial class WindowManager : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManager Instance = new WindowManager();

		public Display DefaultDisplay { get; } = new Display();

		public void AddView(View view, ViewGroup.LayoutParams @params) { view.LayoutParameters = @params; }

		public void RemoveView(View view) { }

		public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params) { view.LayoutParameters = @params; }
	}

	public partial class Display : Java.Lang.Object
	{
		/// <summary>
		/// These sizes are fixed in this stub, while Android reports the device's display.
		/// </summary>
		public int Width => 720;

		public int Height => 1280;

		public int DisplayId => 0;

		public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;

		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = Width;
			outMetrics.HeightPixels = Height;
			outMetrics.Density = 2f;
			outMetrics.DensityDpi = Android.Util.DisplayMetricsDensity.Xhigh;
			outMetrics.ScaledDensity = 2f;
			outMetrics.Xdpi = 320f;
			outMetrics.Ydpi = 320f;
		}

		public void GetSize(Android.Graphics.Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3
	}
}
