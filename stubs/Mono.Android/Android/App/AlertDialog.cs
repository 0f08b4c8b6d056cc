// Stand-in of Android's android.app.AlertDialog and its Builder: title, message, item lists, a custom view and up to three buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.App
{
	public partial class AlertDialog : Dialog
	{
		readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
		EventHandler<DialogClickEventArgs> itemsHandler;
		EventHandler<DialogMultiChoiceClickEventArgs> multiChoiceHandler;

		protected AlertDialog(Context context) : base(context) { }

		/// <summary>
		/// The theme resource id is ignored in this stub, while Android's AlertDialog applies that
		/// theme to the dialog.
		/// </summary>
		protected AlertDialog(Context context, int themeResId) : base(context) { }

		public string Message { get; private set; }

		public string[] Items { get; private set; }

		public ItemsMode ItemsChoice { get; private set; }

		public int CheckedItem { get; private set; } = -1;

		public bool[] CheckedItems { get; private set; }

		public int IconId { get; private set; }

		public new View ContentView => base.ContentView;

		public override void SetTitle(string value) { Title = value; }

		public void SetMessage(string message) { Message = message; }

		public void SetMessage(Java.Lang.ICharSequence message) { Message = message?.ToString(); }

		public void SetIcon(int iconId) { IconId = iconId; }

		/// <summary>
		/// The drawable is dropped and IconId keeps its old value, whereas Android's AlertDialog
		/// shows the given drawable as the dialog's icon.
		/// </summary>
		public void SetIcon(Drawable icon) { }

		public void SetView(View view) { SetContentView(view); }

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			buttons[whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
		}

		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) { SetButton(DialogInterface.ButtonPositive, text, handler); }

		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) { SetButton(DialogInterface.ButtonNegative, text, handler); }

		public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) { SetButton(DialogInterface.ButtonNeutral, text, handler); }

		public IEnumerable<int> Buttons => buttons.Keys.OrderByDescending(k => k);

		public bool HasButton(int which) => buttons.ContainsKey(which);

		public string ButtonText(int which) => buttons.TryGetValue(which, out var b) ? b.Key : null;

		public void PressButton(int which)
		{
			if (!IsShowing)
				throw new InvalidOperationException("The dialog is not showing");
			if (!buttons.TryGetValue(which, out var button))
				throw new ArgumentException("The dialog has no button " + (DialogButtonType)which);
			button.Value?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public void PressButton(DialogButtonType which) { PressButton((int)which); }

		internal void SetItems(string[] items, ItemsMode mode, int checkedItem, bool[] checkedItems, EventHandler<DialogClickEventArgs> handler, EventHandler<DialogMultiChoiceClickEventArgs> multiHandler)
		{
			Items = items;
			ItemsChoice = mode;
			CheckedItem = checkedItem;
			CheckedItems = checkedItems ?? (mode == ItemsMode.MultipleChoice ? new bool[items.Length] : null);
			itemsHandler = handler;
			multiChoiceHandler = multiHandler;
		}

		public void SelectItem(int index)
		{
			if (!IsShowing)
				throw new InvalidOperationException("The dialog is not showing");
			if (Items == null || index < 0 || index >= Items.Length)
				throw new ArgumentOutOfRangeException(nameof(index), "The dialog has no item " + index);
			switch (ItemsChoice)
			{
				case ItemsMode.SingleChoice:
					CheckedItem = index;
					itemsHandler?.Invoke(this, new DialogClickEventArgs(index));
					break;
				case ItemsMode.MultipleChoice:
					CheckedItems[index] = !CheckedItems[index];
					multiChoiceHandler?.Invoke(this, new DialogMultiChoiceClickEventArgs(index, CheckedItems[index]));
					break;
				default:
					itemsHandler?.Invoke(this, new DialogClickEventArgs(index));
					Dismiss();
					break;
			}
		}

		public enum ItemsMode
		{
			None,
			Plain,
			SingleChoice,
			MultipleChoice
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title;
			string message;
			int icon;
			View view;
			int viewLayout;
			bool cancelable = true;
			string[] items;
			ItemsMode mode = ItemsMode.None;
			int checkedItem = -1;
			bool[] checkedItems;
			EventHandler<DialogClickEventArgs> itemsHandler;
			EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;
			EventHandler cancelHandler;
			EventHandler dismissHandler;
			readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context context)
			{
				this.context = context;
			}

			/// <summary>
			/// themeResId is ignored in this stub, whereas Android's Builder uses it to theme the
			/// dialogs it creates.
			/// </summary>
			public Builder(Context context, int themeResId) : this(context) { }

			public Context Context => context;

			public Builder SetTitle(string value)
			{
				title = value;
				return this;
			}

			public Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));

			public Builder SetTitle(Java.Lang.ICharSequence value) => SetTitle(value?.ToString());

			public Builder SetMessage(string value)
			{
				message = value;
				return this;
			}

			public Builder SetMessage(int messageId) => SetMessage(context.GetString(messageId));

			public Builder SetMessage(Java.Lang.ICharSequence value) => SetMessage(value?.ToString());

			public Builder SetIcon(int iconId)
			{
				icon = iconId;
				return this;
			}

			/// <summary>
			/// Returns the builder without keeping the drawable, unlike Android's Builder, which
			/// sets it as the icon of the created dialog.
			/// </summary>
			public Builder SetIcon(Drawable drawable) => this;

			public Builder SetView(View value)
			{
				view = value;
				return this;
			}

			public Builder SetView(int layoutResId)
			{
				viewLayout = layoutResId;
				return this;
			}

			public Builder SetCancelable(bool value)
			{
				cancelable = value;
				return this;
			}

			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener)
			{
				cancelHandler = (s, e) => listener.OnCancel((IDialogInterface)s);
				return this;
			}

			public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
			{
				dismissHandler = (s, e) => listener.OnDismiss((IDialogInterface)s);
				return this;
			}

			Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons.RemoveAll(b => b.Item1 == which);
				buttons.Add(Tuple.Create(which, text, handler));
				return this;
			}

			static EventHandler<DialogClickEventArgs> FromListener(IDialogInterfaceOnClickListener listener)
			{
				if (listener == null)
					return null;
				return (s, e) => listener.OnClick((IDialogInterface)s, e.Which);
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogInterface.ButtonPositive, text, handler);

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogInterface.ButtonPositive, context.GetString(textId), handler);

			public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogInterface.ButtonPositive, text, FromListener(listener));

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogInterface.ButtonNegative, text, handler);

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogInterface.ButtonNegative, context.GetString(textId), handler);

			public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogInterface.ButtonNegative, text, FromListener(listener));

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogInterface.ButtonNeutral, text, handler);

			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogInterface.ButtonNeutral, context.GetString(textId), handler);

			public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogInterface.ButtonNeutral, text, FromListener(listener));

			Builder Items(string[] values, ItemsMode itemsMode, int selected, bool[] selectedItems, EventHandler<DialogClickEventArgs> handler, EventHandler<DialogMultiChoiceClickEventArgs> multi)
			{
				items = values;
				mode = itemsMode;
				checkedItem = selected;
				checkedItems = selectedItems;
				itemsHandler = handler;
				multiHandler = multi;
				return this;
			}

			static string[] Texts(Java.Lang.ICharSequence[] values) => values.Select(v => v?.ToString()).ToArray();

			public Builder SetItems(string[] values, EventHandler<DialogClickEventArgs> handler) => Items(values, ItemsMode.Plain, -1, null, handler, null);

			public Builder SetItems(Java.Lang.ICharSequence[] values, EventHandler<DialogClickEventArgs> handler) => Items(Texts(values), ItemsMode.Plain, -1, null, handler, null);

			public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => Items(context.Resources.GetStringArray(itemsId), ItemsMode.Plain, -1, null, handler, null);

			public Builder SetSingleChoiceItems(string[] values, int checkedIndex, EventHandler<DialogClickEventArgs> handler) => Items(values, ItemsMode.SingleChoice, checkedIndex, null, handler, null);

			public Builder SetSingleChoiceItems(Java.Lang.ICharSequence[] values, int checkedIndex, EventHandler<DialogClickEventArgs> handler) => Items(Texts(values), ItemsMode.SingleChoice, checkedIndex, null, handler, null);

			public Builder SetSingleChoiceItems(int itemsId, int checkedIndex, EventHandler<DialogClickEventArgs> handler) => Items(context.Resources.GetStringArray(itemsId), ItemsMode.SingleChoice, checkedIndex, null, handler, null);

			public Builder SetMultiChoiceItems(string[] values, bool[] checkedValues, EventHandler<DialogMultiChoiceClickEventArgs> handler) => Items(values, ItemsMode.MultipleChoice, -1, checkedValues, null, handler);

			public Builder SetMultiChoiceItems(Java.Lang.ICharSequence[] values, bool[] checkedValues, EventHandler<DialogMultiChoiceClickEventArgs> handler) => Items(Texts(values), ItemsMode.MultipleChoice, -1, checkedValues, null, handler);

			public AlertDialog Create()
			{
				var dialog = new AlertDialog(context);
				dialog.SetTitle(title);
				dialog.SetMessage(message);
				dialog.SetIcon(icon);
				dialog.SetCancelable(cancelable);
				// A view set by SetView(View) wins over a layout id whatever order the two calls
				// came in. In Android each SetView overload clears what the other set, so the last
				// call counts.
				if (view != null)
					dialog.SetView(view);
				else if (viewLayout != 0)
					dialog.SetView(LayoutInflater.From(context).Inflate(viewLayout, null));
				if (items != null)
					dialog.SetItems(items, mode, checkedItem, checkedItems, itemsHandler, multiHandler);
				foreach (var b in buttons)
					dialog.SetButton(b.Item1, b.Item2, b.Item3);
				if (cancelHandler != null)
					dialog.CancelEvent += cancelHandler;
				if (dismissHandler != null)
					dialog.DismissEvent += dismissHandler;
				return dialog;
			}

			public AlertDialog Show()
			{
				var dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	public partial class ProgressDialog : AlertDialog
	{
		public const int StyleSpinner = 0;
		public const int StyleHorizontal = 1;

		public ProgressDialog(Context context) : base(context) { }

		/// <summary>
		/// theme is ignored in this stub, unlike Android's ProgressDialog, which applies it to the
		/// dialog.
		/// </summary>
		public ProgressDialog(Context context, int theme) : base(context) { }

		public int Progress { get; set; }

		public int Max { get; set; } = 100;

		public bool Indeterminate { get; set; }

		public ProgressDialogStyle Style { get; private set; } = ProgressDialogStyle.Spinner;

		public void SetProgressStyle(ProgressDialogStyle style) { Style = style; }

		public void IncrementProgressBy(int diff) { Progress += diff; }

		public static ProgressDialog Show(Context context, string title, string message) => Show(context, title, message, false, false);

		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate) => Show(context, title, message, indeterminate, false);

		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
		{
			var dialog = new ProgressDialog(context);
			dialog.SetTitle(title);
			dialog.SetMessage(message);
			dialog.Indeterminate = indeterminate;
			dialog.SetCancelable(cancelable);
			dialog.Show();
			return dialog;
		}

		public static ProgressDialog Show(Context context, Java.Lang.ICharSequence title, Java.Lang.ICharSequence message, bool indeterminate) => Show(context, title?.ToString(), message?.ToString(), indeterminate, false);
	}

	public enum ProgressDialogStyle
	{
		Spinner = 0,
		Horizontal = 1
	}
}
