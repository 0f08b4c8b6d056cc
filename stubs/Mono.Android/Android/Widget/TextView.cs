// Stand-in of Android's android.widget.TextView: keeps its text, hint, colours, font and input settings, and raises the text watcher events when the text changes.
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public partial class TextView : View
	{
		string text = string.Empty;
		string hint;

		public TextView(Context context) : base(context) { }

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public event EventHandler<EditorActionEventArgs> EditorAction;

		public virtual string Text
		{
			get { return text; }
			set { ChangeText(value ?? string.Empty); }
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get { return new Java.Lang.String(text); }
			set { Text = value != null ? value.ToString() : string.Empty; }
		}

		protected void ChangeText(string newText)
		{
			string old = text;
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, newText.Length));
			text = newText;
			OnTextChanged(newText, 0, old.Length, newText.Length);
			TextChanged?.Invoke(this, new TextChangedEventArgs(newText, 0, old.Length, newText.Length));
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new TextContent(this)));
		}

		protected virtual void OnTextChanged(string newText, int start, int lengthBefore, int lengthAfter) { }

		public void SetText(string value) { Text = value; }

		public void SetText(Java.Lang.ICharSequence value, BufferType type) { TextFormatted = value; }

		public void SetText(int resid) { Text = Context.GetString(resid); }

		public void Append(string value) { Text = text + value; }

		public int Length() => text.Length;

		public string Hint
		{
			get { return hint; }
			set { hint = value; }
		}

		public Java.Lang.ICharSequence HintFormatted
		{
			get { return hint != null ? new Java.Lang.String(hint) : null; }
			set { hint = value != null ? value.ToString() : null; }
		}

		public void SetHint(int resid) { Hint = Context.GetString(resid); }

		public Color TextColor { get; private set; } = Color.Black;

		public int CurrentTextColor => TextColor.ToArgb();

		public void SetTextColor(Color color) { TextColor = color; }

		public Color HintTextColor { get; private set; } = Color.Gray;

		public void SetHintTextColor(Color color) { HintTextColor = color; }

		public Typeface Typeface { get; set; } = Typeface.Default;

		public void SetTypeface(Typeface tf) { Typeface = tf; }

		public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = Typeface.Create(tf, style); }

		public float TextSize { get; set; } = 14f;

		/// <summary>
		/// Android converts the size from the given unit to pixels, and TextSize reports pixels.
		/// Here the unit is ignored, so SetTextSize(ComplexUnitType.Dip, 20) leaves TextSize at 20.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) { TextSize = size; }

		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

		public InputTypes InputType { get; set; } = InputTypes.ClassText;

		public ImeAction ImeOptions { get; set; }

		public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

		public bool IsSingleLine { get; private set; }

		public void SetSingleLine() { IsSingleLine = true; }

		public void SetSingleLine(bool singleLine) { IsSingleLine = singleLine; }

		public int MaxLines { get; private set; } = int.MaxValue;

		public void SetMaxLines(int maxLines) { MaxLines = maxLines; }

		/// <summary>
		/// Android's setLines also fixes the minimum line count; here only MaxLines is set.
		/// </summary>
		public void SetLines(int lines) { MaxLines = lines; }

		public string Error { get; set; }

		public void SetError(string error, Android.Graphics.Drawables.Drawable icon) { Error = error; }

		public int TextAppearance { get; private set; }

		// Android's text appearances set the text size (small 14sp, medium 18sp, large 22sp).
		public void SetTextAppearance(int resId)
		{
			// Only these three sizes are applied here. Android also applies each style's colour
			// and typeface, and the sizes of other styles.
			TextAppearance = resId;
			if (resId == Android.Resource.Style.TextAppearanceSmall)
				TextSize = 14f;
			else if (resId == Android.Resource.Style.TextAppearanceMedium)
				TextSize = 18f;
			else if (resId == Android.Resource.Style.TextAppearanceLarge)
				TextSize = 22f;
		}

		public void SetTextAppearance(Context context, int resId) { SetTextAppearance(resId); }

		public bool SelectAllOnFocus { get; private set; }

		public void SetSelectAllOnFocus(bool selectAllOnFocus) { SelectAllOnFocus = selectAllOnFocus; }

		public override bool RequestFocus()
		{
			bool focused = base.RequestFocus();
			if (focused && SelectAllOnFocus)
			{
				SelectionStart = 0;
				SelectionEnd = text.Length;
			}
			return focused;
		}

		public int SelectionStart { get; protected set; }

		public int SelectionEnd { get; protected set; }

		// What the user sees: the text through its transformation (dots for passwords).
		public string DisplayedText => TransformationMethod != null ? TransformationMethod.GetTransformation(text) : text;

		// The IME action key (Done, Search, Go...) pressed on this view: runs the editor action listeners.
		public virtual void OnEditorAction(ImeAction actionCode)
		{
			var handler = EditorAction;
			// When no listener handles the action, Android runs a default action, such as moving
			// focus for Next. Here only the event is raised, and any value a handler sets on
			// Handled is ignored.
			if (handler != null)
				handler(this, new EditorActionEventArgs(false, actionCode, null));
		}

		public override string ToString() => GetType().Name + " \"" + text + "\"";

		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
			Editable = 2,
		}

		public partial class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }

			public ImeAction ActionId { get; private set; }

			public KeyEvent Event { get; private set; }
		}

		internal sealed class TextContent : IEditable
		{
			readonly TextView owner;

			public TextContent(TextView owner) { this.owner = owner; }

			public int Length() => owner.text.Length;

			public override string ToString() => owner.text;
		}
	}

	public partial class EditText : TextView
	{
		public EditText(Context context) : base(context) { }

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected override void OnTextChanged(string newText, int start, int lengthBefore, int lengthAfter)
		{
			SelectionStart = SelectionEnd = newText.Length;
		}

		public void SetSelection(int index) { SetSelection(index, index); }

		public void SetSelection(int start, int stop)
		{
			// Android throws IndexOutOfBoundsException with this message; this stub throws
			// ArgumentOutOfRangeException instead.
			if (start < 0 || start > Text.Length || stop < 0 || stop > Text.Length)
				throw new ArgumentOutOfRangeException(nameof(start), "setSpan (" + start + " ... " + stop + ") ends beyond length " + Text.Length);
			SelectionStart = start;
			SelectionEnd = stop;
		}

		public void SelectAll() { SetSelection(0, Text.Length); }

		public IEditable EditableText => new TextContent(this);
	}

	public partial class Button : TextView
	{
		public Button(Context context) : base(context) { }

		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
