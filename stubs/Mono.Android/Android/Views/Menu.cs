// Stand-in of Android's android.view.Menu, MenuItem and MenuInflater: option menus filled from Resources/menu/*.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Views
{
	public partial interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);

		IMenuItem Add(string title);

		IMenuItem FindItem(int id);

		IMenuItem GetItem(int index);

		int Size();

		bool HasVisibleItems { get; }

		void RemoveItem(int id);

		void Clear();
	}

	public partial interface IMenuItem
	{
		int ItemId { get; }

		int GroupId { get; }

		int Order { get; }

		string Title { get; }

		Java.Lang.ICharSequence TitleFormatted { get; }

		bool IsEnabled { get; }

		bool IsVisible { get; }

		bool IsChecked { get; }

		bool IsCheckable { get; }

		bool HasSubMenu { get; }

		IMenuItem SetTitle(string title);

		IMenuItem SetTitle(int titleRes);

		IMenuItem SetEnabled(bool enabled);

		IMenuItem SetVisible(bool visible);

		IMenuItem SetChecked(bool isChecked);

		IMenuItem SetCheckable(bool checkable);

		IMenuItem SetIcon(int iconRes);

		void SetShowAsAction(ShowAsAction actionEnum);
	}

	[Flags]
	public enum ShowAsAction
	{
		Never = 0,
		IfRoom = 1,
		Always = 2,
		WithText = 4,
		CollapseActionView = 8
	}

	public partial class Menu : Java.Lang.Object, IMenu
	{
		readonly List<MenuItem> items = new List<MenuItem>();

		public Menu(Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }

		public IReadOnlyList<MenuItem> Items => items;

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(Context, itemId, groupId, order, title);
			// Items stay in call order, and the order argument never sorts them, unlike Android,
			// where each item is inserted by its order, so GetItem and Items may differ from it.
			items.Add(item);
			return item;
		}

		public IMenuItem Add(string title) => Add(0, 0, 0, title);

		public IMenuItem FindItem(int id)
		{
			foreach (var item in items)
			{
				if (item.ItemId == id)
					return item;
				var inSub = item.SubMenu?.FindItem(id);
				if (inSub != null)
					return inSub;
			}
			return null;
		}

		public IMenuItem GetItem(int index) => items[index];

		public int Size() => items.Count;

		public bool HasVisibleItems => items.Any(i => i.IsVisible);

		/// <summary>
		/// Every item with this id is removed, whereas Android removes only the first match.
		/// </summary>
		public void RemoveItem(int id) { items.RemoveAll(i => i.ItemId == id); }

		public void Clear() { items.Clear(); }
	}

	public partial class MenuItem : Java.Lang.Object, IMenuItem
	{
		readonly Context context;

		public MenuItem(Context context, int itemId, int groupId, int order, string title)
		{
			this.context = context;
			ItemId = itemId;
			GroupId = groupId;
			Order = order;
			Title = title;
		}

		public int ItemId { get; private set; }

		public int GroupId { get; private set; }

		public int Order { get; private set; }

		public string Title { get; private set; }

		public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title ?? "");

		public bool IsEnabled { get; private set; } = true;

		public bool IsVisible { get; private set; } = true;

		public bool IsChecked { get; private set; }

		public bool IsCheckable { get; private set; }

		public Menu SubMenu { get; internal set; }

		public bool HasSubMenu => SubMenu != null;

		public int IconResource { get; private set; }

		public ShowAsAction ShowAsAction { get; private set; }

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		internal bool InvokeClick()
		{
			if (MenuItemClick == null)
				return false;
			var e = new MenuItemClickEventArgs(true, this);
			MenuItemClick(this, e);
			return e.Handled;
		}

		public IMenuItem SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public IMenuItem SetTitle(int titleRes) => SetTitle(context.GetString(titleRes));

		public IMenuItem SetEnabled(bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public IMenuItem SetChecked(bool isChecked)
		{
			IsChecked = isChecked;
			return this;
		}

		public IMenuItem SetCheckable(bool checkable)
		{
			IsCheckable = checkable;
			return this;
		}

		public IMenuItem SetIcon(int iconRes)
		{
			IconResource = iconRes;
			return this;
		}

		public void SetShowAsAction(ShowAsAction actionEnum) { ShowAsAction = actionEnum; }

		public override string ToString() => Title;
	}

	public partial class MenuItemClickEventArgs : EventArgs
	{
		public MenuItemClickEventArgs(bool handled, IMenuItem item)
		{
			Handled = handled;
			Item = item;
		}

		public bool Handled { get; set; }

		public IMenuItem Item { get; private set; }
	}

	public partial class MenuInflater : Java.Lang.Object
	{
		readonly Context context;

		public MenuInflater(Context context)
		{
			this.context = context;
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			var doc = AppResources.LoadXml("menu", menuRes);
			Fill(doc.Root, menu);
		}

		void Fill(XElement element, IMenu menu)
		{
			foreach (var child in element.Elements())
			{
				if (child.Name.LocalName == "group")
				{
					Fill(child, menu);
					continue;
				}
				if (child.Name.LocalName != "item")
					continue;
				int id = AppResources.IdAttribute(child);
				int order = int.TryParse(AndroidXml.Attr(child, "orderInCategory"), out int o) ? o : 0;
				// Group id is always 0 here, and a <group>'s own enabled, visible and checkable
				// settings are ignored; Android gives each item its group's android:id and
				// settings.
				var item = (MenuItem)menu.Add(0, id, order, AppResources.ResolveText(AndroidXml.Attr(child, "title")) ?? "");
				if (AndroidXml.Attr(child, "enabled") == "false")
					item.SetEnabled(false);
				if (AndroidXml.Attr(child, "visible") == "false")
					item.SetVisible(false);
				if (AndroidXml.Attr(child, "checkable") == "true")
					item.SetCheckable(true);
				if (AndroidXml.Attr(child, "checked") == "true")
					item.SetChecked(true);
				var sub = child.Element("menu");
				if (sub != null)
				{
					item.SubMenu = new Menu(context);
					Fill(sub, item.SubMenu);
				}
			}
		}
	}
}
