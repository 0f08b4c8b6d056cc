// Stand-in of Android's android.app.Activity: a screen on the host's activity stack with its lifecycle, content views, options menu and results.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Activity : ContextThemeWrapper
	{
		internal enum State { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

		internal State LifeState = State.Initialized;
		internal Activity ResultTo;
		internal int RequestCode = -1;
		internal readonly List<Action> PendingResults = new List<Action>();
		internal readonly IBinder Token = new Binder();
		bool trackingBack;
		IMenu optionsMenu;
		bool menuInvalid = true;
		string title;
		Intent intent;

		public Activity() { }

		protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

		public virtual Intent Intent
		{
			get { return intent; }
			set { intent = value; }
		}

		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				OnTitleChanged(new Java.Lang.String(value ?? ""), new Android.Graphics.Color(TitleColor));
			}
		}

		public Java.Lang.ICharSequence TitleFormatted
		{
			get { return title == null ? null : new Java.Lang.String(title); }
			set { Title = value?.ToString(); }
		}

		public int TitleColor { get; set; }

		public void SetTitle(int titleId) { Title = GetString(titleId); }

		public void SetTitle(string value) { Title = value; }

		protected virtual void OnTitleChanged(Java.Lang.ICharSequence title, Android.Graphics.Color color) { }

		public View ContentView { get; private set; }

		public virtual void SetContentView(int layoutResID)
		{
			SetContentView(LayoutInflater.Inflate(layoutResID, null));
		}

		public virtual void SetContentView(View view)
		{
			ContentView = view;
			Window.SetContent(view);
			OnContentChanged();
		}

		public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
		{
			view.LayoutParameters = @params;
			SetContentView(view);
		}

		public virtual void OnContentChanged() { }

		public virtual View FindViewById(int id) => ContentView?.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public View CurrentFocus => ContentView?.FindFocus();

		Window window;

		public Window Window => window ?? (window = new Window(this));

		public IWindowManager WindowManager => Android.Views.WindowManager.Instance;

		ActionBar actionBar;

		public ActionBar ActionBar => actionBar ?? (actionBar = new ActionBar(this));

		public bool RequestWindowFeature(WindowFeatures featureId)
		{
			Window.RequestFeature(featureId);
			// Always true in this stub, while Android returns whether the feature is now enabled.
			return true;
		}

		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

		public override LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public virtual MenuInflater MenuInflater => new MenuInflater(this);

		FragmentManager fragmentManager;

		public FragmentManager FragmentManager => fragmentManager ?? (fragmentManager = new FragmentManager(this));

		public Application Application => Application.Instance;

		public bool IsFinishing { get; internal set; }

		public bool IsDestroyed => LifeState == State.Destroyed;

		/// <summary>
		/// Fixed false in this stub, while Android reports true while the activity is being
		/// recreated for a configuration change.
		/// </summary>
		public bool IsChangingConfigurations => false;

		public ComponentName ComponentName => new ComponentName(this, GetType());

		public ComponentName CallingActivity => ResultTo?.ComponentName;

		/// <summary>
		/// Always null in this stub, while Android returns the parent when this activity is
		/// embedded in another.
		/// </summary>
		public Activity Parent => null;

		public bool HasWindowFocus => Host.Top == this && Host.TopDialog == null;

		public Android.Content.ContentResolver ContentResolver => Android.Content.ContentResolver.Instance;

		public override void StartActivity(Intent intent)
		{
			Host.StartActivity(this, intent, -1, null);
		}

		public override void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			Host.StartActivity(this, intent, requestCode, null);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options)
		{
			Host.StartActivity(this, intent, requestCode, options);
		}

		public void StartActivityForResult(Type activityType, int requestCode)
		{
			StartActivityForResult(new Intent(this, activityType), requestCode);
		}

		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;

		public void SetResult(Result resultCode)
		{
			ResultCode = resultCode;
			ResultData = null;
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		internal void DeliverResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Host.FinishActivity(this);
		}

		/// <summary>
		/// Ignored in this stub, while Android uses these animation resources for the transition.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				trackingBack = true;
				return true;
			}
			return false;
		}

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back && trackingBack)
			{
				trackingBack = false;
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual bool OnKeyLongPress(Keycode keyCode, KeyEvent e) => false;

		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			var focus = CurrentFocus;
			if (focus != null && focus.DispatchKeyEvent(e))
				return true;
			if (e.Action == KeyEventActions.Down)
				return OnKeyDown(e.KeyCode, e);
			return OnKeyUp(e.KeyCode, e);
		}

		public virtual bool DispatchTouchEvent(MotionEvent ev) => OnTouchEvent(ev);

		public virtual bool OnTouchEvent(MotionEvent e) => false;

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnUserInteraction() { }

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => OnOptionsItemSelected(item);

		public virtual void OnOptionsMenuClosed(IMenu menu) { }

		public virtual void InvalidateOptionsMenu()
		{
			menuInvalid = true;
		}

		public IMenu OptionsMenu
		{
			get
			{
				if (optionsMenu == null || menuInvalid)
				{
					var menu = new Menu(this);
					menuInvalid = false;
					optionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
				}
				if (optionsMenu != null && !OnPrepareOptionsMenu(optionsMenu))
					return null;
				return optionsMenu;
			}
		}

		public void RunOnUiThread(Action action)
		{
			if (Host.IsUiThread)
				action();
			else
				Host.Post(action);
		}

		public void RunOnUiThread(Java.Lang.IRunnable action)
		{
			RunOnUiThread(action.Run);
		}

		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var results = new Permission[permissions.Length];
			// Results are posted without prompting the user, each left at the enum's default
			// value, while Android asks the user first.
			Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

		/// <summary>
		/// Always false in this stub, while Android can return true after the user has denied the
		/// permission before.
		/// </summary>
		public bool ShouldShowRequestPermissionRationale(string permission) => false;

		protected virtual void OnCreate(Bundle savedInstanceState) { }

		protected virtual void OnPostCreate(Bundle savedInstanceState) { }

		protected virtual void OnStart() { }

		protected virtual void OnRestart() { }

		protected virtual void OnResume() { }

		protected virtual void OnPostResume() { }

		protected virtual void OnPause() { }

		protected virtual void OnStop() { }

		protected virtual void OnDestroy() { }

		protected virtual void OnNewIntent(Intent intent) { }

		protected virtual void OnSaveInstanceState(Bundle outState) { }

		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

		protected virtual void OnUserLeaveHint() { }

		public virtual void OnAttachedToWindow() { }

		public virtual void OnWindowFocusChanged(bool hasFocus) { }

		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		public virtual void OnLowMemory() { }

		internal void PerformCreate(Bundle state)
		{
			LifeState = State.Created;
			OnCreate(state);
		}

		internal void PerformStart()
		{
			OnStart();
			LifeState = State.Started;
		}

		internal void PerformRestart()
		{
			OnRestart();
		}

		internal void PerformPostCreate(Bundle state)
		{
			OnPostCreate(state);
		}

		internal void PerformResume()
		{
			OnResume();
			LifeState = State.Resumed;
			OnPostResume();
		}

		internal void PerformPause()
		{
			OnPause();
			LifeState = State.Paused;
		}

		internal void PerformStop()
		{
			OnSaveInstanceState(new Bundle());
			OnStop();
			LifeState = State.Stopped;
		}

		internal void PerformDestroy()
		{
			LifeState = State.Destroyed;
			OnDestroy();
		}

		internal void PerformNewIntent(Intent newIntent)
		{
			OnNewIntent(newIntent);
		}

		public override string ToString() => GetType().Name;
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}
}
