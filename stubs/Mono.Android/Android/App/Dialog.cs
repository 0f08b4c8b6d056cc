// Stand-in of Android's android.app.Dialog: a window over an activity that the host lists while it shows.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Dialog : Java.Lang.Object, IDialogInterface
	{
		bool created;
		IDialogInterfaceOnDismissListener dismissListener;
		IDialogInterfaceOnCancelListener cancelListener;

		public Dialog(Context context)
		{
			Context = context;
			Owner = context as Activity ?? Host.Top;
		}

		/// <summary>
		/// The theme is ignored in this stub, while Android applies themeResId to the dialog's
		/// window.
		/// </summary>
		public Dialog(Context context, int themeResId) : this(context) { }

		protected Dialog(Context context, bool cancelable, EventHandler cancelHandler) : this(context)
		{
			Cancelable = cancelable;
			if (cancelHandler != null)
				CancelEvent += cancelHandler;
		}

		public Context Context { get; private set; }

		public Activity Owner { get; private set; }

		public Activity OwnerActivity => Owner;

		Window window;

		public Window Window => window ?? (window = new Window(Context));

		public bool IsShowing { get; private set; }

		public bool Cancelable { get; private set; } = true;

		public bool CanceledOnTouchOutside { get; private set; } = true;

		string title;

		public virtual string Title
		{
			get { return title; }
			protected set { title = value; }
		}

		public View ContentView { get; private set; }

		public LayoutInflater LayoutInflater => LayoutInflater.From(Context);

		public event EventHandler DismissEvent;

		public event EventHandler CancelEvent;

		public event EventHandler ShowEvent;

		public event EventHandler<DialogKeyEventArgs> KeyPress;

		public virtual void SetTitle(string value) { Title = value; }

		public virtual void SetTitle(int titleId) { Title = Context.GetString(titleId); }

		public virtual void SetTitle(Java.Lang.ICharSequence value) { Title = value?.ToString(); }

		public void SetCancelable(bool flag) { Cancelable = flag; }

		public void SetCanceledOnTouchOutside(bool cancel) { CanceledOnTouchOutside = cancel; }

		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { dismissListener = listener; }

		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { cancelListener = listener; }

		public virtual void SetContentView(int layoutResID)
		{
			SetContentView(LayoutInflater.Inflate(layoutResID, null));
		}

		public virtual void SetContentView(View view)
		{
			ContentView = view;
			Window.SetContent(view);
		}

		public virtual View FindViewById(int id) => ContentView?.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public View CurrentFocus => ContentView?.FindFocus();

		protected virtual void OnCreate(Bundle savedInstanceState) { }

		protected virtual void OnStart() { }

		protected virtual void OnStop() { }

		public void Create()
		{
			if (created)
				return;
			created = true;
			OnCreate(null);
		}

		public virtual void Show()
		{
			if (IsShowing)
				return;
			Create();
			OnStart();
			IsShowing = true;
			Host.ShowDialog(this);
			ShowEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Hide()
		{
			IsShowing = false;
			Host.RemoveDialog(this);
		}

		public virtual void Dismiss()
		{
			bool wasShowing = IsShowing;
			IsShowing = false;
			Host.RemoveDialog(this);
			if (!wasShowing)
				return;
			OnStop();
			// The cancel and dismiss listeners and events run at once, inside Cancel and Dismiss;
			// Android's Dialog posts them as messages to its handler, so they run only after the
			// call returns.
			dismissListener?.OnDismiss(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Cancel()
		{
			cancelListener?.OnCancel(this);
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
				return true;
			return false;
		}

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual void OnBackPressed()
		{
			if (Cancelable)
				Cancel();
		}

		internal bool HandleKey(Keycode key)
		{
			bool handled = false;
			foreach (var action in new[] { KeyEventActions.Down, KeyEventActions.Up })
			{
				var e = new KeyEvent(action, key);
				if (KeyPress != null)
				{
					var args = new DialogKeyEventArgs(true, key, e);
					KeyPress(this, args);
					if (args.Handled)
					{
						handled = true;
						continue;
					}
				}
				var focus = CurrentFocus;
				if (focus != null && focus.DispatchKeyEvent(e))
				{
					handled = true;
					continue;
				}
				handled |= action == KeyEventActions.Down ? OnKeyDown(key, e) : OnKeyUp(key, e);
			}
			return handled;
		}

		public override string ToString() => GetType().Name + (Title != null ? " \"" + Title + "\"" : "");
	}

	public partial class DialogKeyEventArgs : EventArgs
	{
		public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
		{
			Handled = handled;
			KeyCode = keyCode;
			Event = e;
		}

		public bool Handled { get; set; }

		public Keycode KeyCode { get; private set; }

		public KeyEvent Event { get; private set; }
	}
}
