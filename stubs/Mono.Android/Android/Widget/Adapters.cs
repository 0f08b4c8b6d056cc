// Stand-in of Android's adapter types (IAdapter, IListAdapter, ISpinnerAdapter, BaseAdapter, BaseAdapter<T>, ArrayAdapter, ArrayAdapter<T>): the list views ask them for Count and GetView.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public partial interface IAdapter : IDisposable
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		bool HasStableIds { get; }
		bool IsEmpty { get; }
		int ViewTypeCount { get; }
		int GetItemViewType(int position);
	}

	public partial interface IListAdapter : IAdapter
	{
		bool AreAllItemsEnabled();
		bool IsEnabled(int position);
	}

	public partial interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		protected BaseAdapter() { }

		protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

		// Raised by NotifyDataSetChanged / NotifyDataSetInvalidated; list views only remember that their rows are stale.
		internal event EventHandler DataSetChanged;

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

		public virtual bool HasStableIds => false;

		public virtual bool IsEmpty => Count == 0;

		public virtual int ViewTypeCount => 1;

		public virtual int GetItemViewType(int position) => 0;

		public virtual bool AreAllItemsEnabled() => true;

		public virtual bool IsEnabled(int position) => true;

		public virtual void NotifyDataSetChanged() { DataSetChanged?.Invoke(this, EventArgs.Empty); }

		/// <summary>
		/// Raises the same event as NotifyDataSetChanged, so a list view only marks its rows stale,
		/// whereas Android tells observers separately that the data is no longer valid.
		/// </summary>
		public virtual void NotifyDataSetInvalidated() { DataSetChanged?.Invoke(this, EventArgs.Empty); }

		internal static Java.Lang.Object Wrap(object value)
		{
			if (value == null)
				return null;
			if (value is Java.Lang.Object o)
				return o;
			if (value is string s)
				return new Java.Lang.String(s);
			return new ItemObject(value);
		}

		sealed class ItemObject : Java.Lang.Object
		{
			public ItemObject(object instance) { Instance = instance; }

			public object Instance { get; private set; }

			public override string ToString() => Instance.ToString();

			public override bool Equals(object obj) => obj is ItemObject other ? Equals(Instance, other.Instance) : Equals(Instance, obj);

			public override int GetHashCode() => Instance.GetHashCode();
		}
	}

	public abstract partial class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position) => Wrap(this[position]);
	}

	// Shows each item's ToString in a TextView: the layout's root, the view with the given text view id, or Android's built-in list item layouts.
	public partial class ArrayAdapter : BaseAdapter
	{
		readonly List<object> items;
		readonly int resource;
		readonly int fieldId;
		int dropDownResource;

		public ArrayAdapter(Context context, int resource) : this(context, resource, 0, (IList)null) { }

		public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, (IList)null) { }

		public ArrayAdapter(Context context, int resource, IList objects) : this(context, resource, 0, objects) { }

		public ArrayAdapter(Context context, int resource, Java.Lang.Object[] objects) : this(context, resource, 0, (IList)objects) { }

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects)
		{
			Context = context;
			this.resource = resource;
			dropDownResource = resource;
			fieldId = textViewResourceId;
			// The items are copied into a new list, unlike Android, where ArrayAdapter keeps the
			// caller's list (so later changes to it show up) and wraps an array as a fixed-size
			// list whose Add throws. Here Add works after any constructor, and the caller's list
			// or array is never changed.
			items = new List<object>();
			if (objects != null)
				foreach (var o in objects)
					items.Add(o);
		}

		public Context Context { get; private set; }

		protected List<object> Items => items;

		public override int Count => items.Count;

		public override Java.Lang.Object GetItem(int position) => Wrap(items[position]);

		public override long GetItemId(int position) => position;

		public void Add(Java.Lang.Object item) { AddItem(item); }

		protected void AddItem(object item)
		{
			items.Add(item);
			NotifyDataSetChanged();
		}

		public void Clear()
		{
			items.Clear();
			NotifyDataSetChanged();
		}

		public void SetDropDownViewResource(int resource) { dropDownResource = resource; }

		public override View GetView(int position, View convertView, ViewGroup parent) => CreateView(position, convertView, parent, resource);

		public override View GetDropDownView(int position, View convertView, ViewGroup parent) => CreateView(position, convertView, parent, dropDownResource);

		View CreateView(int position, View convertView, ViewGroup parent, int layout)
		{
			View view = convertView ?? InflateItem(layout, parent);
			TextView text;
			if (fieldId == 0)
				text = view as TextView;
			else
				text = view.FindViewById<TextView>(fieldId);
			if (text == null)
				throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
			var item = items[position];
			text.Text = item != null ? item.ToString() : "null";
			return view;
		}

		View InflateItem(int layout, ViewGroup parent)
		{
			// Android's built-in item layouts are built in code here, as a TextView or as a
			// CheckedTextView for the choice layouts, with id Text1, whereas Android inflates them
			// from its own resources.
			if (IsBuiltInItemLayout(layout))
			{
				TextView view = layout == Android.Resource.Layout.SimpleListItemSingleChoice || layout == Android.Resource.Layout.SimpleListItemMultipleChoice || layout == Android.Resource.Layout.SimpleListItemChecked
					? new CheckedTextView(Context)
					: new TextView(Context);
				view.Id = Android.Resource.Id.Text1;
				return view;
			}
			return LayoutInflater.From(Context).Inflate(layout, parent, false);
		}

		static bool IsBuiltInItemLayout(int layout) =>
			layout == Android.Resource.Layout.SimpleListItem1
			|| layout == Android.Resource.Layout.SimpleSpinnerItem
			|| layout == Android.Resource.Layout.SimpleSpinnerDropDownItem
			|| layout == Android.Resource.Layout.SimpleDropDownItem1Line
			|| layout == Android.Resource.Layout.SimpleListItemSingleChoice
			|| layout == Android.Resource.Layout.SimpleListItemMultipleChoice
			|| layout == Android.Resource.Layout.SimpleListItemChecked;
	}

	public partial class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource) : base(context, resource) { }

		public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId) { }

		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, 0, (IList)new List<T>(objects)) { }

		public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, 0, (IList)objects) { }

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, (IList)new List<T>(objects)) { }

		public T this[int position] => (T)Items[position];

		public void Add(T item) { AddItem(item); }

		public int GetPosition(T item) => Items.IndexOf(item);
	}

	// Stand-in of Android's android.widget.CheckedTextView: the text row of Android's choice list layouts.
	public partial class CheckedTextView : TextView
	{
		public CheckedTextView(Context context) : base(context) { }

		public CheckedTextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public bool Checked { get; set; }
	}
}
