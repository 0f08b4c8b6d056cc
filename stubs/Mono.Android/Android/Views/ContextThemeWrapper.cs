// Stand-in of Android's android.view.ContextThemeWrapper: a context with a theme (themes are not drawn here).
using Android.Content;

namespace Android.Views
{
	public partial class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper() { }

		public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }

		public virtual void SetTheme(int resid) { }
	}
}
