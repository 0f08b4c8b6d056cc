// Stand-in of Android's layout containers (LinearLayout, RelativeLayout, FrameLayout, TableLayout, TableRow, ScrollView, HorizontalScrollView) and their layout parameters.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public partial class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected LinearLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual Orientation Orientation { get; set; } = Orientation.Horizontal;

		public float WeightSum { get; set; } = -1f;

		public GravityFlags Gravity { get; private set; } = GravityFlags.Start | GravityFlags.Top;

		public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

		public new partial class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }

			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public float Weight { get; set; }

			public GravityFlags Gravity { get; set; } = GravityFlags.NoGravity;
		}
	}

	public partial class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public new partial class LayoutParams : ViewGroup.MarginLayoutParams
		{
			readonly System.Collections.Generic.Dictionary<LayoutRules, int> rules = new System.Collections.Generic.Dictionary<LayoutRules, int>();

			public LayoutParams(int width, int height) : base(width, height) { }

			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public void AddRule(LayoutRules verb) { rules[verb] = -1; }

			public void AddRule(LayoutRules verb, int subject) { rules[verb] = subject; }

			public void RemoveRule(LayoutRules verb) { rules.Remove(verb); }
		}
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Above = 2,
		Below = 3,
		AlignBaseline = 4,
		AlignLeft = 5,
		AlignTop = 6,
		AlignRight = 7,
		AlignBottom = 8,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
	}

	public partial class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public new partial class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }

			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public GravityFlags Gravity { get; set; } = GravityFlags.NoGravity;
		}
	}

	public partial class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }

		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }

		public bool StretchAllColumns { get; set; }

		/// <summary>
		/// Ignored in this stub, whereas Android records which columns may stretch.
		/// </summary>
		public void SetColumnStretchable(int columnIndex, bool isStretchable) { }

		public new partial class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }
		}
	}

	public partial class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context) { Orientation = Orientation.Horizontal; }

		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Horizontal; }

		public View GetVirtualChildAt(int i) => GetChildAt(i);

		public int VirtualChildCount => ChildCount;

		public new partial class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams() : base(MatchParent, WrapContent) { }

			public LayoutParams(int width, int height) : base(width, height) { }

			public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }

			public LayoutParams(int column) : base(MatchParent, WrapContent) { Column = column; }

			public int Column { get; set; } = -1;

			public int Span { get; set; } = 1;
		}
	}

	public partial class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }

		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int ScrollX { get; private set; }

		public int ScrollY { get; private set; }

		/// <summary>
		/// Clamped only at zero, unlike Android, which also keeps the scroll within the content's
		/// size, so positions past the end stay as given.
		/// </summary>
		public void ScrollTo(int x, int y) { ScrollX = Math.Max(0, x); ScrollY = Math.Max(0, y); }

		/// <summary>
		/// Jumps at once, whereas Android animates the scroll.
		/// </summary>
		public void SmoothScrollTo(int x, int y) { ScrollTo(x, y); }

		public bool FullScroll(FocusSearchDirection direction)
		{
			// Any direction but Up sets int.MaxValue rather than the content's bottom, and true
			// comes back even when nothing moved, unlike Android, which returns false when the
			// target is already in view.
			ScrollY = direction == FocusSearchDirection.Up ? 0 : int.MaxValue;
			return true;
		}
	}

	public partial class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context) { }

		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int ScrollX { get; private set; }

		public void ScrollTo(int x, int y) { ScrollX = Math.Max(0, x); }

		public void SmoothScrollTo(int x, int y) { ScrollTo(x, y); }
	}

	public partial class RadioGroup : LinearLayout
	{
		int checkedId = View.NoId;
		bool protect;

		public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }

		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public int CheckedRadioButtonId => checkedId;

		/// <summary>
		/// A button without an id is tracked as NoId, so checking it leaves CheckedRadioButtonId at
		/// NoId, whereas Android gives such a button a generated id when it is added.
		/// </summary>
		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			if (child is RadioButton button)
			{
				if (button.Checked)
				{
					protect = true;
					if (checkedId != View.NoId)
						SetCheckedStateForView(checkedId, false);
					protect = false;
					SetCheckedId(button.Id);
				}
				button.CheckedChangeForGroup += Child_CheckedChange;
			}
			base.AddView(child, index, @params);
		}

		public override void RemoveViewAt(int index)
		{
			if (GetChildAt(index) is RadioButton button)
				button.CheckedChangeForGroup -= Child_CheckedChange;
			base.RemoveViewAt(index);
		}

		void Child_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			if (protect)
				return;
			if (!e.IsChecked)
			{
				if (((View)sender).Id == checkedId)
					SetCheckedId(View.NoId);
				return;
			}
			protect = true;
			if (checkedId != View.NoId)
				SetCheckedStateForView(checkedId, false);
			protect = false;
			SetCheckedId(((View)sender).Id);
		}

		public void Check(int id)
		{
			if (id != View.NoId && id == checkedId)
				return;
			if (checkedId != View.NoId)
				SetCheckedStateForView(checkedId, false);
			if (id != View.NoId)
				SetCheckedStateForView(id, true);
			SetCheckedId(id);
		}

		public void ClearCheck() { Check(View.NoId); }

		void SetCheckedId(int id)
		{
			checkedId = id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
		}

		void SetCheckedStateForView(int viewId, bool isChecked)
		{
			if (FindViewById(viewId) is RadioButton button)
			{
				bool old = protect;
				protect = true;
				button.Checked = isChecked;
				protect = old;
			}
		}

		public partial class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }

			public int CheckedId { get; private set; }
		}
	}
}
