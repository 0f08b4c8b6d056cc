// Stand-in of Android's android.view.ViewGroup: a view holding an ordered list of child views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public partial class ViewGroup : View, IViewParent, IViewManager
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

		protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public int IndexOfChild(View child) => children.IndexOf(child);

		public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

		public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

		public virtual void AddView(View child) { AddView(child, -1, child.LayoutParameters); }

		public virtual void AddView(View child, int index) { AddView(child, index, child.LayoutParameters); }

		public virtual void AddView(View child, LayoutParams @params) { AddView(child, -1, @params); }

		public virtual void AddView(View child, int width, int height) { AddView(child, -1, new LayoutParams(width, height)); }

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child == null)
				throw new ArgumentNullException(nameof(child));
			// Android throws IllegalStateException here, and it rejects an index above ChildCount
			// rather than appending as this method does.
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			// With null params the child keeps its own LayoutParameters, possibly null, whereas
			// Android falls back to generateDefaultLayoutParams.
			if (@params != null)
				child.LayoutParameters = @params;
			if (index < 0 || index > children.Count)
				children.Add(child);
			else
				children.Insert(index, child);
			child.Parent = this;
			ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
		}

		public virtual void RemoveView(View view)
		{
			int index = children.IndexOf(view);
			if (index >= 0)
				RemoveViewAt(index);
		}

		public virtual void RemoveViewAt(int index)
		{
			var child = children[index];
			if (child.FindFocus() != null)
				child.FindFocus().ClearFocus();
			children.RemoveAt(index);
			child.Parent = null;
			ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
		}

		public virtual void RemoveAllViews()
		{
			while (children.Count > 0)
				RemoveViewAt(children.Count - 1);
		}

		public void RemoveAllViewsInLayout() { RemoveAllViews(); }

		public void UpdateViewLayout(View view, LayoutParams @params) { view.LayoutParameters = @params; }

		public override View FindViewById(int id)
		{
			if (id == Id)
				return this;
			foreach (var child in children)
			{
				var found = child.FindViewById(id);
				if (found != null)
					return found;
			}
			return null;
		}

		public override View FindViewWithTag(Java.Lang.Object tag)
		{
			if (Equals(Tag, tag))
				return this;
			foreach (var child in children)
			{
				var found = child.FindViewWithTag(tag);
				if (found != null)
					return found;
			}
			return null;
		}

		public override View FindFocus()
		{
			if (IsFocused)
				return this;
			foreach (var child in children)
			{
				var found = child.FindFocus();
				if (found != null)
					return found;
			}
			return null;
		}

		public View FocusedChild
		{
			get
			{
				foreach (var child in children)
					if (child.FindFocus() != null)
						return child;
				return null;
			}
		}

		public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

		public IEnumerable<View> Children => children;

		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

			/// <summary>
			/// The attribute set is ignored and both sizes are WrapContent, whereas Android reads
			/// layout_width and layout_height and throws if either is missing.
			/// </summary>
			public LayoutParams(Context c, IAttributeSet attrs) : this(WrapContent, WrapContent) { }

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public partial class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }

			public MarginLayoutParams(LayoutParams source) : base(source) { }

			public int LeftMargin { get; set; }

			public int TopMargin { get; set; }

			public int RightMargin { get; set; }

			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}

		public partial class ChildViewAddedEventArgs : EventArgs
		{
			public ChildViewAddedEventArgs(View parent, View child)
			{
				Parent = parent;
				Child = child;
			}

			public View Parent { get; private set; }

			public View Child { get; private set; }
		}

		public partial class ChildViewRemovedEventArgs : EventArgs
		{
			public ChildViewRemovedEventArgs(View parent, View child)
			{
				Parent = parent;
				Child = child;
			}

			public View Parent { get; private set; }

			public View Child { get; private set; }
		}
	}

	public partial interface IViewManager
	{
		void AddView(View view, ViewGroup.LayoutParams @params);

		void RemoveView(View view);

		void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
	}

	public enum DescendantFocusability
	{
		BeforeDescendants = 131072,
		AfterDescendants = 262144,
		BlockDescendants = 393216
	}
}
