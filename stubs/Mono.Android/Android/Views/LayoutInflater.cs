// Stand-in of Android's android.view.LayoutInflater: builds view trees from the app's Resources/layout/*.xml files.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public partial class LayoutInflater : Java.Lang.Object
	{
		static readonly string[] BarePrefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
		static readonly ConcurrentDictionary<string, Type> typeCache = new ConcurrentDictionary<string, Type>();

		public LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view = InflateBuiltIn(resource);
			if (view != null)
				return Attach(view, root, attachToRoot);
			var doc = AppResources.LoadXml("layout", resource);
			return Inflate(doc.Root, root, attachToRoot);
		}

		View Inflate(XElement element, ViewGroup root, bool attachToRoot)
		{
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren(element, root);
				return root;
			}
			var view = CreateView(element);
			if (view is ViewGroup group)
				InflateChildren(element, group);
			view.FinishInflate();
			return Attach(view, root, attachToRoot);
		}

		static View Attach(View view, ViewGroup root, bool attachToRoot)
		{
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		void InflateChildren(XElement element, ViewGroup parent)
		{
			foreach (var child in element.Elements())
			{
				switch (child.Name.LocalName)
				{
					case "include":
						InflateInclude(child, parent);
						break;
					case "merge":
						throw new InflateException("<merge /> must be the root element");
					// A <fragment> element adds no view here, unlike Android, where the activity's
					// factory creates the fragment and inserts its view.
					case "fragment":
						break;
					case "requestFocus":
						parent.RequestFocus();
						break;
					default:
						var view = CreateView(child);
						if (view is ViewGroup group)
							InflateChildren(child, group);
						view.FinishInflate();
						parent.AddView(view);
						break;
				}
			}
		}

		void InflateInclude(XElement include, ViewGroup parent)
		{
			string layout = (string)include.Attribute("layout");
			if (layout == null || !layout.StartsWith("@layout/"))
				throw new InflateException("You must specify a valid layout reference in <include layout=\"@layout/...\" />");
			var doc = AppResources.LoadXml("layout", layout.Substring(8));
			if (doc.Root.Name.LocalName == "merge")
			{
				InflateChildren(doc.Root, parent);
				return;
			}
			// Only the include's id and visibility carry over here, whereas Android also applies
			// the include's layout_width and layout_height to the included root when both are
			// given.
			var view = Inflate(doc.Root, null, false);
			if (AndroidXml.Attr(include, "id") != null)
				view.Id = AppResources.IdAttribute(include);
			string visibility = AndroidXml.Attr(include, "visibility");
			if (visibility != null)
				view.Visibility = ParseVisibility(visibility);
			parent.AddView(view);
		}

		View CreateView(XElement element)
		{
			string name = element.Name.LocalName;
			if (name == "view")
				name = (string)element.Attribute("class") ?? throw new InflateException("<view> without class attribute");
			var type = FindViewType(name);
			if (type == null)
				throw new InflateException("Binary XML: Error inflating class " + name + ": no view class of that name is known");
			var attrs = new XmlAttributeSet(element);
			View view = Construct(type, attrs);
			view.Attributes = attrs;
			ApplyAttributes(view, element);
			return view;
		}

		View Construct(Type type, IAttributeSet attrs)
		{
			var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			// The (Context) constructor is tried first here, so a view with both constructors
			// never sees its attributes in the constructor; Android always calls the (Context,
			// AttributeSet) one.
			var ctor = type.GetConstructor(flags, null, new[] { typeof(Context) }, null);
			if (ctor != null)
				return (View)ctor.Invoke(new object[] { Context });
			ctor = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			if (ctor != null)
				return (View)ctor.Invoke(new object[] { Context, attrs });
			ctor = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet), typeof(int) }, null);
			if (ctor != null)
				return (View)ctor.Invoke(new object[] { Context, attrs, 0 });
			throw new InflateException("Binary XML: Error inflating class " + type.FullName + ": no (Context) or (Context, IAttributeSet) constructor");
		}

		public static Type FindViewType(string name)
		{
			return typeCache.GetOrAdd(name, n =>
			{
				if (!n.Contains("."))
				{
					var own = typeof(View).Assembly;
					foreach (var prefix in BarePrefixes)
					{
						var t = own.GetType(prefix + n);
						if (t != null && typeof(View).IsAssignableFrom(t))
							return t;
					}
					return null;
				}
				if (Android.App.Host.App != null)
					foreach (var reference in Android.App.Host.App.GetReferencedAssemblies())
						try { Assembly.Load(reference); } catch (System.IO.IOException) { }
				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				foreach (var a in assemblies)
				{
					var t = a.GetType(n);
					if (t != null && typeof(View).IsAssignableFrom(t))
						return t;
				}
				foreach (var a in assemblies)
				{
					// This case-insensitive retry has no counterpart in Android, where class
					// lookup is case-sensitive.
					var t = a.GetType(n, false, true);
					if (t != null && typeof(View).IsAssignableFrom(t))
						return t;
				}
				return null;
			});
		}

		static ViewStates ParseVisibility(string value)
		{
			switch (value)
			{
				case "visible":
					return ViewStates.Visible;
				case "invisible":
					return ViewStates.Invisible;
				case "gone":
					return ViewStates.Gone;
				default:
					throw new InflateException("Unknown android:visibility value " + value);
			}
		}

		/// <summary>
		/// A dimension keeps only its leading number, so "16dp" and "16sp" both give 16 with no
		/// unit or density conversion, and a missing size gives WrapContent; Android converts per
		/// unit and throws when layout_width or layout_height is missing.
		/// </summary>
		static int ParseSize(string value)
		{
			if (value == null)
				return ViewGroup.LayoutParams.WrapContent;
			if (value == "match_parent" || value == "fill_parent")
				return ViewGroup.LayoutParams.MatchParent;
			if (value == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
			return double.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? (int)d : ViewGroup.LayoutParams.WrapContent;
		}

		static void SetProperty(View view, string property, object value)
		{
			var p = view.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance, null, value.GetType(), Type.EmptyTypes, null);
			if (p != null && p.CanWrite)
				p.SetValue(view, value);
		}

		static void ApplyAttributes(View view, XElement element)
		{
			if (AndroidXml.Attr(element, "id") != null)
				view.Id = AppResources.IdAttribute(element);
			// Every view gets plain ViewGroup.LayoutParams, whereas Android builds the parent's
			// own params type through generateLayoutParams, and this method reads only the
			// attributes below instead of the full styled set.
			view.LayoutParameters = new ViewGroup.LayoutParams(ParseSize(AndroidXml.Attr(element, "layout_width")), ParseSize(AndroidXml.Attr(element, "layout_height")));
			string text = AndroidXml.Attr(element, "text");
			if (text != null)
				SetProperty(view, "Text", AppResources.ResolveText(text));
			string hint = AndroidXml.Attr(element, "hint");
			if (hint != null)
				SetProperty(view, "Hint", AppResources.ResolveText(hint));
			string isChecked = AndroidXml.Attr(element, "checked");
			if (isChecked != null)
				SetProperty(view, "Checked", isChecked == "true");
			string visibility = AndroidXml.Attr(element, "visibility");
			if (visibility != null)
				view.Visibility = ParseVisibility(visibility);
			string enabled = AndroidXml.Attr(element, "enabled");
			if (enabled != null)
				view.Enabled = enabled == "true";
			string focusable = AndroidXml.Attr(element, "focusable");
			if (focusable != null)
				view.Focusable = focusable == "true";
			string clickable = AndroidXml.Attr(element, "clickable");
			if (clickable != null)
				view.Clickable = clickable == "true";
			string tag = AndroidXml.Attr(element, "tag");
			if (tag != null)
				view.Tag = new Java.Lang.String(AppResources.ResolveText(tag));
			string imeOptions = AndroidXml.Attr(element, "imeOptions");
			if (imeOptions != null)
				SetProperty(view, "ImeOptions", ParseImeAction(imeOptions));
		}

		// android:imeOptions: the action part ("actionSearch", "actionDone"...) of a value that may carry flags too.
		static Android.Views.InputMethods.ImeAction ParseImeAction(string value)
		{
			foreach (var part in value.Split('|'))
			{
				if (part.StartsWith("action") && Enum.TryParse(part.Substring(6), true, out Android.Views.InputMethods.ImeAction action))
					return action;
			}
			return Android.Views.InputMethods.ImeAction.Unspecified;
		}

		// Android's own list item layouts (android.R.layout.*), as their XML would build them.
		View InflateBuiltIn(int resource)
		{
			switch (resource)
			{
				case Android.Resource.Layout.SimpleListItem1:
				case Android.Resource.Layout.SimpleSpinnerItem:
				case Android.Resource.Layout.SimpleSpinnerDropDownItem:
				case Android.Resource.Layout.SimpleDropDownItem1Line:
				case Android.Resource.Layout.SelectDialogItem:
					return BuiltInText("TextView", Android.Resource.Id.Text1);
				case Android.Resource.Layout.SimpleListItemChecked:
				case Android.Resource.Layout.SimpleListItemSingleChoice:
				case Android.Resource.Layout.SimpleListItemMultipleChoice:
				case Android.Resource.Layout.SelectDialogSingleChoice:
				case Android.Resource.Layout.SelectDialogMultiChoice:
					return BuiltInText("CheckedTextView", Android.Resource.Id.Text1);
				case Android.Resource.Layout.SimpleListItem2:
					var group = (ViewGroup)Construct(FindViewType("TwoLineListItem") ?? FindViewType("LinearLayout"), null);
					group.AddView(BuiltInText("TextView", Android.Resource.Id.Text1));
					group.AddView(BuiltInText("TextView", Android.Resource.Id.Text2));
					return group;
				default:
					return null;
			}
		}

		View BuiltInText(string widget, int id)
		{
			var type = FindViewType(widget) ?? FindViewType("TextView");
			if (type == null)
				throw new InflateException("Binary XML: Error inflating class " + widget);
			var view = Construct(type, null);
			view.Id = id;
			view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			return view;
		}
	}

	public partial class InflateException : Java.Lang.RuntimeException
	{
		public InflateException(string message) : base(message) { }
	}
}
