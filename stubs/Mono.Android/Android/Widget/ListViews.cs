// Stand-in of Android's adapter views (AdapterView, AbsListView, ListView, Spinner): they ask their adapter for rows only when asked to draw them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2,
		MultipleModal = 3,
	}

	public enum ScrollState
	{
		Idle = 0,
		TouchScroll = 1,
		Fling = 2,
	}

	public abstract partial class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;
		public const long InvalidRowId = long.MinValue;

		protected AdapterView(Context context) : base(context) { }

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public event EventHandler<NothingSelectedEventArgs> NothingSelected;

		IOnItemClickListener itemClickListener;

		public void SetOnItemClickListener(IOnItemClickListener l) { itemClickListener = l; }

		internal abstract IAdapter RawAdapter { get; }

		public int Count => RawAdapter != null ? RawAdapter.Count : 0;

		public Java.Lang.Object GetItemAtPosition(int position)
		{
			var adapter = RawAdapter;
			return adapter == null || position < 0 ? null : adapter.GetItem(position);
		}

		public long GetItemIdAtPosition(int position)
		{
			var adapter = RawAdapter;
			return adapter == null || position < 0 ? InvalidRowId : adapter.GetItemId(position);
		}

		public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;

		public long SelectedItemId => GetItemIdAtPosition(SelectedItemPosition);

		public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? GetItemAtPosition(SelectedItemPosition) : null;

		/// <summary>
		/// Null for list views in this stub, whereas Android's ListView returns the view of the
		/// selected row.
		/// </summary>
		public virtual View SelectedView => null;

		public abstract void SetSelection(int position);

		public bool PerformItemClick(View view, int position, long id)
		{
			bool handled = false;
			if (itemClickListener != null)
			{
				itemClickListener.OnItemClick(this, view, position, id);
				handled = true;
			}
			if (ItemClick != null)
			{
				ItemClick(this, new ItemClickEventArgs(this, view, position, id));
				handled = true;
			}
			return handled;
		}

		public bool PerformItemLongClick(View view, int position, long id)
		{
			if (ItemLongClick == null)
				return false;
			var e = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick(this, e);
			return e.Handled;
		}

		protected void RaiseItemSelected(View view, int position, long id)
		{
			if (position >= 0)
				ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
			else
				NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
		}

		public interface IOnItemClickListener
		{
			void OnItemClick(AdapterView parent, View view, int position, long id);
		}

		public partial class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		public partial class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public bool Handled { get; set; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		public partial class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		public partial class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }

			public AdapterView Parent { get; private set; }
		}
	}

	public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView(Context context) : base(context) { }

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public abstract T Adapter { get; set; }

		internal override IAdapter RawAdapter => Adapter;
	}

	public abstract partial class AbsListView : AdapterView<IListAdapter>
	{
		IListAdapter adapter;
		readonly HashSet<int> checkedPositions = new HashSet<int>();
		bool rowsStale = true;

		protected AbsListView(Context context) : base(context) { }

		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public event EventHandler<ScrollEventArgs> Scroll;

		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

		public override IListAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter is BaseAdapter oldBase)
					oldBase.DataSetChanged -= Adapter_DataSetChanged;
				adapter = value;
				if (adapter is BaseAdapter newBase)
					newBase.DataSetChanged += Adapter_DataSetChanged;
				checkedPositions.Clear();
				SelectedItemPosition = InvalidPosition;
				rowsStale = true;
				RemoveAllViews();
			}
		}

		void Adapter_DataSetChanged(object sender, EventArgs e)
		{
			rowsStale = true;
		}

		// True when the adapter changed since the rows were last drawn.
		public bool RowsStale => rowsStale;

		public ChoiceMode ChoiceMode { get; set; } = ChoiceMode.None;

		public bool FastScrollEnabled { get; set; }

		public bool TextFilterEnabled { get; set; }

		/// <summary>
		/// Every row counts as visible here, so FirstVisiblePosition is 0 and LastVisiblePosition
		/// is Count - 1 (-1 for an empty list), whereas Android counts only the rows on screen.
		/// </summary>
		public int FirstVisiblePosition => 0;

		public int LastVisiblePosition => Count - 1;

		public int CheckedItemPosition
		{
			get
			{
				if (ChoiceMode != ChoiceMode.Single)
					return InvalidPosition;
				foreach (var p in checkedPositions)
					return p;
				return InvalidPosition;
			}
		}

		public int CheckedItemCount => checkedPositions.Count;

		public bool IsItemChecked(int position) => checkedPositions.Contains(position);

		public void SetItemChecked(int position, bool value)
		{
			if (ChoiceMode == ChoiceMode.None)
				return;
			if (value && ChoiceMode == ChoiceMode.Single)
				checkedPositions.Clear();
			if (value)
				checkedPositions.Add(position);
			else
				checkedPositions.Remove(position);
		}

		public void ClearChoices() { checkedPositions.Clear(); }

		public override void SetSelection(int position)
		{
			SelectedItemPosition = position >= 0 && position < Count ? position : InvalidPosition;
		}

		/// <summary>
		/// Does nothing in this stub, whereas Android scrolls the list to the position.
		/// </summary>
		public void SmoothScrollToPosition(int position) { }

		// Draws the rows as Android's layout pass does: every row from the adapter, reusing the previous row view of that position, becomes a child.
		public IList<View> LayoutRows()
		{
			var old = new List<View>();
			for (int i = 0; i < ChildCount; i++)
				old.Add(GetChildAt(i));
			RemoveAllViews();
			var rows = new List<View>();
			var a = adapter;
			int count = a != null ? a.Count : 0;
			for (int position = 0; position < count; position++)
			{
				// The old view at the same position is offered for reuse whatever its
				// GetItemViewType, unlike Android, which only passes a recycled view of the same
				// view type, so an adapter with several view types may get a convert view of
				// another kind.
				View convert = position < old.Count ? old[position] : null;
				View row = a.GetView(position, convert, this);
				if (row == null)
					continue;
				if (row.Parent is ViewGroup p)
					p.RemoveView(row);
				AddView(row);
				rows.Add(row);
			}
			rowsStale = false;
			return rows;
		}

		// A tap on row N: the row's own click handler if it has one (then the list gets no item click, as on Android), else the list's item click.
		public bool ClickRow(int position)
		{
			var row = RowAt(position);
			if (ChoiceMode != ChoiceMode.None)
				SetItemChecked(position, ChoiceMode == ChoiceMode.Single || !IsItemChecked(position));
			if (row != null && row.HasOnClickListeners)
				return row.PerformClick();
			if (PerformItemClick(row, position, adapter.GetItemId(position)))
				return true;
			var inner = FirstClickable(row as ViewGroup);
			return inner != null && inner.PerformClick();
		}

		// The view a tap on a row without its own handler lands on: its first descendant that listens for clicks.
		static View FirstClickable(ViewGroup group)
		{
			if (group == null)
				return null;
			for (int i = 0; i < group.ChildCount; i++)
			{
				var child = group.GetChildAt(i);
				if (child.HasOnClickListeners && child.Visibility == ViewStates.Visible)
					return child;
				var inner = FirstClickable(child as ViewGroup);
				if (inner != null)
					return inner;
			}
			return null;
		}

		// A long press on row N.
		public bool LongClickRow(int position)
		{
			var row = RowAt(position);
			if (PerformItemLongClick(row, position, adapter.GetItemId(position)))
				return true;
			return row != null && row.PerformLongClick();
		}

		View RowAt(int position)
		{
			if (adapter == null || position < 0 || position >= adapter.Count)
				throw new ArgumentOutOfRangeException(nameof(position), "No row " + position + " in the list");
			if (rowsStale || ChildCount != adapter.Count)
				LayoutRows();
			return GetChildAt(position);
		}

		public interface IOnScrollListener
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
		}

		public partial class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
			{
				View = view;
				FirstVisibleItem = firstVisibleItem;
				VisibleItemCount = visibleItemCount;
				TotalItemCount = totalItemCount;
			}

			public AbsListView View { get; private set; }
			public int FirstVisibleItem { get; private set; }
			public int VisibleItemCount { get; private set; }
			public int TotalItemCount { get; private set; }
		}

		public partial class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
			{
				View = view;
				ScrollState = scrollState;
			}

			public AbsListView View { get; private set; }
			public ScrollState ScrollState { get; private set; }
		}
	}

	public partial class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public int DividerHeight { get; set; } = 1;

		public Android.Graphics.Drawables.Drawable Divider { get; set; }

		public bool ItemsCanFocus { get; set; }
	}

	public partial class Spinner : AdapterView<ISpinnerAdapter>
	{
		ISpinnerAdapter adapter;
		int notifiedPosition = InvalidPosition;
		bool notifyPending;

		public Spinner(Context context) : base(context) { }

		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public string Prompt { get; set; }

		public override ISpinnerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				adapter = value;
				notifiedPosition = InvalidPosition;
				SelectedItemPosition = adapter != null && adapter.Count > 0 ? 0 : InvalidPosition;
				ScheduleSelectionNotice();
			}
		}

		// The selection is reported to ItemSelected on the next layout pass (the UI queue), and only when it changed, as Android does.
		public override void SetSelection(int position)
		{
			if (adapter == null || position < 0 || position >= adapter.Count)
				return;
			SelectedItemPosition = position;
			ScheduleSelectionNotice();
		}

		public void SetSelection(int position, bool animate) { SetSelection(position); }

		void ScheduleSelectionNotice()
		{
			if (notifyPending)
				return;
			notifyPending = true;
			Post(() =>
			{
				notifyPending = false;
				int position = SelectedItemPosition;
				// Only the position is compared, unlike Android, which also reports a change of
				// the row id at that position. A new adapter resets notifiedPosition, so selecting
				// 0 again is still reported.
				if (position == notifiedPosition)
					return;
				notifiedPosition = position;
				RaiseItemSelected(SelectedView, position, GetItemIdAtPosition(position));
			});
		}

		// The view the closed spinner shows: the adapter's view of the selected item.
		public override View SelectedView
		{
			get
			{
				int position = SelectedItemPosition;
				if (adapter == null || position < 0 || position >= adapter.Count)
					return null;
				// A new view is built on each read with no convert view, unlike Android, which
				// returns the row view the spinner already shows, so changes made to the returned
				// view are not kept.
				return adapter.GetView(position, null, this);
			}
		}

		// The rows of the open drop-down list.
		public IList<View> DropDownRows()
		{
			var rows = new List<View>();
			int count = adapter != null ? adapter.Count : 0;
			for (int i = 0; i < count; i++)
				rows.Add(adapter.GetDropDownView(i, null, this));
			return rows;
		}
	}
}
