// Stand-in of the Android support library's DrawerLayout (Android.Support.V4.Widget): a layout whose side drawers open and close by gravity.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
	public partial class DrawerLayout : ViewGroup
	{
		readonly HashSet<int> openDrawers = new HashSet<int>();

		public DrawerLayout(Context context) : base(context) { }

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public bool IsDrawerOpen(int drawerGravity) => openDrawers.Contains(drawerGravity);

		public void OpenDrawer(int gravity) { openDrawers.Add(gravity); }

		public void CloseDrawer(int gravity) { openDrawers.Remove(gravity); }

		public void CloseDrawers() { openDrawers.Clear(); }
	}
}
