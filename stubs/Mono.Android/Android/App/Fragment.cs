// Stand-in of Android's android.app.Fragment, DialogFragment and FragmentManager: a dialog fragment shows the dialog its OnCreateDialog returns.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public partial class Fragment : Java.Lang.Object
	{
		public Fragment() { }

		public Activity Activity { get; internal set; }

		public Context Context => Activity;

		public Bundle Arguments { get; set; }

		public string Tag { get; internal set; }

		public FragmentManager FragmentManager { get; internal set; }

		public bool IsAdded => Activity != null;

		public string GetString(int resId) => Activity.GetString(resId);

		public virtual void OnCreate(Bundle savedInstanceState) { }

		public virtual void OnDestroy() { }
	}

	public partial class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
	{
		public DialogFragment() { }

		public Dialog Dialog { get; private set; }

		public bool Cancelable { get; set; } = true;

		public bool ShowsDialog { get; set; } = true;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

		/// <summary>
		/// The fragment is added, created and its dialog shown at once, inside Show; on Android,
		/// Show commits a fragment transaction that runs later, and the dialog is created during
		/// the fragment's lifecycle.
		/// </summary>
		public virtual void Show(FragmentManager manager, string tag)
		{
			Activity = manager.Activity;
			FragmentManager = manager;
			Tag = tag;
			manager.Add(this);
			OnCreate(null);
			Dialog = OnCreateDialog(null);
			Dialog.SetCancelable(Cancelable);
			Dialog.SetOnDismissListener(this);
			Dialog.SetOnCancelListener(this);
			Dialog.Show();
		}

		public virtual void Dismiss()
		{
			Dialog?.Dismiss();
		}

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			FragmentManager?.Remove(this);
		}

		public virtual void OnCancel(IDialogInterface dialog) { }
	}

	public partial class FragmentManager : Java.Lang.Object
	{
		readonly List<Fragment> fragments = new List<Fragment>();

		internal FragmentManager(Activity activity)
		{
			Activity = activity;
		}

		internal Activity Activity { get; private set; }

		internal void Add(Fragment fragment)
		{
			if (!fragments.Contains(fragment))
				fragments.Add(fragment);
		}

		internal void Remove(Fragment fragment)
		{
			fragments.Remove(fragment);
		}

		public Fragment FindFragmentByTag(string tag) => fragments.Find(f => f.Tag == tag && tag != null);

		public IList<Fragment> Fragments => fragments.AsReadOnly();
	}
}
