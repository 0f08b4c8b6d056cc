// Stand-in of Android's android.view.View: a plain object keeping id, visibility, enabled state, tag, parent and listeners.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
	public partial class View : Java.Lang.Object
	{
		public const int NoId = -1;

		ViewStates visibility = ViewStates.Visible;
		bool enabled = true;
		bool focused;

		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
			Attributes = attrs;
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }

		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }

		protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

		public Context Context { get; private set; }

		public IAttributeSet Attributes { get; internal set; }

		public virtual int Id { get; set; } = NoId;

		public virtual ViewStates Visibility
		{
			get { return visibility; }
			set
			{
				if (visibility == value)
					return;
				visibility = value;
				OnVisibilityChanged(this, value);
			}
		}

		public bool IsShown
		{
			get
			{
				// A view with no parent counts as shown if it and its ancestors are visible,
				// whereas Android also returns false when the view is not attached to a window.
				for (View v = this; v != null; v = v.Parent as View)
					if (v.Visibility != ViewStates.Visible)
						return false;
				return true;
			}
		}

		public virtual bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public virtual bool Focusable { get; set; } = true;

		public virtual bool FocusableInTouchMode { get; set; } = true;

		/// <summary>
		/// Clickable and LongClickable start true here, whereas a plain Android View starts not
		/// clickable unless its style or a click listener sets it.
		/// </summary>
		public virtual bool Clickable { get; set; } = true;

		public virtual bool LongClickable { get; set; } = true;

		public virtual bool Selected { get; set; }

		public virtual bool Activated { get; set; }

		public virtual bool Pressed { get; set; }

		public bool IsFocused => focused;

		/// <summary>
		/// Only this view's own focus counts, and ViewGroup does not override it, unlike Android,
		/// where HasFocus is also true when a descendant holds focus.
		/// </summary>
		public bool HasFocus => focused;

		public virtual Java.Lang.Object Tag { get; set; }

		readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();

		public Java.Lang.Object GetTag(int key) => keyedTags.TryGetValue(key, out var v) ? v : null;

		public void SetTag(int key, Java.Lang.Object tag) { keyedTags[key] = tag; }

		public IViewParent Parent { get; internal set; }

		public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

		public View RootView
		{
			get
			{
				View v = this;
				while (v.Parent is View p)
					v = p;
				return v;
			}
		}

		public virtual float Alpha { get; set; } = 1f;

		public virtual float Rotation { get; set; }

		public virtual float ScaleX { get; set; } = 1f;

		public virtual float ScaleY { get; set; } = 1f;

		public virtual float TranslationX { get; set; }

		public virtual float TranslationY { get; set; }

		/// <summary>
		/// Size comes from positive LayoutParameters rather than from layout, so 100 gives 100 and
		/// MatchParent or WrapContent give 0, whereas Android reports the laid-out size.
		/// </summary>
		public virtual int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : 0;

		public virtual int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 0;

		public int MeasuredWidth => Width;

		public int MeasuredHeight => Height;

		public virtual int PaddingLeft { get; private set; }

		public virtual int PaddingTop { get; private set; }

		public virtual int PaddingRight { get; private set; }

		public virtual int PaddingBottom { get; private set; }

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public int MinimumHeight { get; set; }

		public int MinimumWidth { get; set; }

		public void SetMinimumHeight(int h) { MinimumHeight = h; }

		public void SetMinimumWidth(int w) { MinimumWidth = w; }

		public virtual Drawable Background { get; set; }

		public Color BackgroundColor { get; private set; }

		public int BackgroundResource { get; private set; }

		public virtual void SetBackgroundColor(Color color)
		{
			BackgroundColor = color;
			Background = new ColorDrawable(color);
		}

		public virtual void SetBackgroundResource(int resid)
		{
			BackgroundResource = resid;
			Background = null;
		}

		public virtual void SetBackgroundDrawable(Drawable background) { Background = background; }

		public IBinder WindowToken => Context is Activity a && !a.IsDestroyed ? a.Token : null;

		public IBinder ApplicationWindowToken => WindowToken;

		public bool KeepScreenOn { get; set; }

		public event EventHandler Click;

		public event EventHandler<LongClickEventArgs> LongClick;

		public event EventHandler<TouchEventArgs> Touch;

		public event EventHandler<KeyEventArgs> KeyPress;

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		IOnClickListener clickListener;
		IOnLongClickListener longClickListener;
		IOnTouchListener touchListener;
		IOnKeyListener keyListener;
		IOnFocusChangeListener focusListener;

		public void SetOnClickListener(IOnClickListener l) { clickListener = l; }

		public void SetOnLongClickListener(IOnLongClickListener l) { longClickListener = l; }

		public void SetOnTouchListener(IOnTouchListener l) { touchListener = l; }

		public void SetOnKeyListener(IOnKeyListener l) { keyListener = l; }

		public void SetOnFocusChangeListener(IOnFocusChangeListener l) { focusListener = l; }

		public bool HasOnClickListeners => Click != null || clickListener != null;

		public virtual bool PerformClick()
		{
			bool handled = false;
			if (clickListener != null)
			{
				clickListener.OnClick(this);
				handled = true;
			}
			if (Click != null)
			{
				Click(this, EventArgs.Empty);
				handled = true;
			}
			return handled;
		}

		public virtual bool PerformLongClick()
		{
			bool handled = false;
			if (longClickListener != null)
				handled |= longClickListener.OnLongClick(this);
			if (LongClick != null)
			{
				var e = new LongClickEventArgs(true);
				LongClick(this, e);
				handled |= e.Handled;
			}
			return handled;
		}

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && touchListener.OnTouch(this, e))
				return true;
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			// Any Up on an enabled view clicks here, with no press tracking and no Clickable check
			// as Android does.
			if (e.Action == MotionEventActions.Up && Enabled)
				return PerformClick();
			return false;
		}

		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (keyListener != null && keyListener.OnKey(this, e.KeyCode, e))
				return true;
			if (KeyPress != null)
			{
				var args = new KeyEventArgs(true, e.KeyCode, e);
				KeyPress(this, args);
				if (args.Handled)
					return true;
			}
			if (e.Action == KeyEventActions.Down)
				return OnKeyDown(e.KeyCode, e);
			return OnKeyUp(e.KeyCode, e);
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

		public virtual bool RequestFocus()
		{
			if (!Focusable || Visibility != ViewStates.Visible)
				return false;
			var root = RootView;
			var old = root.FindFocus();
			if (old == this)
				return true;
			if (old != null)
				old.SetFocused(false);
			SetFocused(true);
			return true;
		}

		public bool RequestFocus(FocusSearchDirection direction) => RequestFocus();

		public bool RequestFocusFromTouch() => RequestFocus();

		public virtual void ClearFocus()
		{
			if (focused)
				SetFocused(false);
		}

		internal void SetFocused(bool value)
		{
			if (focused == value)
				return;
			focused = value;
			OnFocusChanged(value, FocusSearchDirection.Forward, null);
			focusListener?.OnFocusChange(this, value);
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true, value));
		}

		protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect) { }

		public virtual View FindFocus() => focused ? this : null;

		protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }

		public virtual View FindViewById(int id) => id == Id ? this : null;

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public virtual View FindViewWithTag(Java.Lang.Object tag) => Equals(Tag, tag) ? this : null;

		public bool Post(Action action)
		{
			Host.Post(action);
			return true;
		}

		public bool Post(Java.Lang.IRunnable action)
		{
			Host.Post(action.Run);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Host.PostDelayed(action, delayMillis);
			return true;
		}

		public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis)
		{
			Host.PostDelayed(action.Run, delayMillis);
			return true;
		}

		public virtual void Invalidate() { }

		public void PostInvalidate() { }

		public virtual void RequestLayout() { }

		/// <summary>
		/// Measuring and layout do nothing here and never reach OnMeasure, OnLayout or
		/// OnSizeChanged, unlike Android.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }

		public virtual void Layout(int l, int t, int r, int b) { }

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		protected virtual void OnDraw(Canvas canvas) { }

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		protected virtual void OnAttachedToWindow() { }

		protected virtual void OnDetachedFromWindow() { }

		protected virtual void OnFinishInflate() { }

		internal void FinishInflate() { OnFinishInflate(); }

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { }

		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

		public override string ToString()
		{
			string name = Id != NoId ? Host.NameOfId(Id) : null;
			return GetType().Name + (name != null ? "#" + name : "");
		}

		public partial class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }

			public bool Handled { get; set; }
		}

		public partial class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; private set; }
		}

		public partial class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
			{
				Handled = handled;
				KeyCode = keyCode;
				Event = e;
			}

			public bool Handled { get; set; }

			public Keycode KeyCode { get; private set; }

			public KeyEvent Event { get; private set; }
		}

		public partial class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool handled, bool hasFocus)
			{
				Handled = handled;
				HasFocus = hasFocus;
			}

			public bool Handled { get; set; }

			public bool HasFocus { get; private set; }
		}

		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public interface IOnLongClickListener
		{
			bool OnLongClick(View v);
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnKeyListener
		{
			bool OnKey(View v, Keycode keyCode, KeyEvent e);
		}

		public interface IOnFocusChangeListener
		{
			void OnFocusChange(View v, bool hasFocus);
		}

		public static partial class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;

			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;

			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
		}
	}

	public partial interface IViewParent
	{
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public enum FocusSearchDirection
	{
		Backward = 1,
		Forward = 2,
		Left = 17,
		Up = 33,
		Right = 66,
		Down = 130
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648
	}

	public partial class ViewTreeObserver : Java.Lang.Object
	{
		/// <summary>
		/// Nothing in this stub raises GlobalLayout, unlike Android, which raises it after each
		/// layout pass.
		/// </summary>
		public event EventHandler GlobalLayout;

		public bool IsAlive => true;
	}
}
