// Stand-in of Android's android.widget.SearchView: keeps the query and hint, and raises QueryTextChange / QueryTextSubmit.
using System;
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public partial class SearchView : LinearLayout
	{
		string query = string.Empty;
		string oldQuery;
		bool iconified;
		IOnQueryTextListener listener;

		public SearchView(Context context) : base(context) { }

		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public SearchView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

		public event EventHandler<CloseEventArgs> Close;

		public string Query => query;

		public string QueryHint { get; private set; }

		public void SetQueryHint(string hint) { QueryHint = hint; }

		public bool IsIconfiedByDefault { get; private set; } = true;

		public void SetIconifiedByDefault(bool iconify)
		{
			IsIconfiedByDefault = iconify;
			iconified = iconify;
		}

		public bool Iconified
		{
			get { return iconified; }
			set
			{
				if (value == iconified)
					return;
				// Iconifying here always raises Close and, unless that is handled, clears the
				// query and iconifies. Android's setIconified(true) instead clears a non-empty
				// query without iconifying or raising Close.
				if (value)
				{
					var e = new CloseEventArgs(false);
					Close?.Invoke(this, e);
					if (e.Handled)
						return;
					SetQuery(string.Empty, false);
				}
				iconified = value;
			}
		}

		public void SetOnQueryTextListener(IOnQueryTextListener l) { listener = l; }

		// Sets the text of the query field; a change runs QueryTextChange (the first setting always does, as Android starts without
		// a previous query), and submit runs QueryTextSubmit for a non-empty query.
		public void SetQuery(string newQuery, bool submit)
		{
			newQuery = newQuery ?? string.Empty;
			if (newQuery != query || oldQuery == null)
			{
				query = newQuery;
				oldQuery = newQuery;
				bool handled = listener != null && listener.OnQueryTextChange(query);
				QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(handled, query));
			}
			if (submit && query.Length > 0)
			{
				bool handled = listener != null && listener.OnQueryTextSubmit(query);
				var e = new QueryTextSubmitEventArgs(handled, query);
				QueryTextSubmit?.Invoke(this, e);
			}
		}

		public interface IOnQueryTextListener
		{
			bool OnQueryTextChange(string newText);
			bool OnQueryTextSubmit(string query);
		}

		public partial class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool handled, string newText)
			{
				Handled = handled;
				NewText = newText;
			}

			public bool Handled { get; set; }
			public string NewText { get; private set; }
		}

		public partial class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool handled, string query)
			{
				Handled = handled;
				Query = query;
			}

			public bool Handled { get; set; }
			public string Query { get; private set; }
		}

		public partial class CloseEventArgs : EventArgs
		{
			public CloseEventArgs(bool handled) { Handled = handled; }

			public bool Handled { get; set; }
		}
	}
}
