// Stand-in of Xamarin.Android's manifest attributes ([Activity], [IntentFilter], [Application]...), read by the host to find and launch activities.
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed partial class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public string Name { get; set; }

		public bool MainLauncher { get; set; }

		public LaunchMode LaunchMode { get; set; }

		public ConfigChanges ConfigurationChanges { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }

		public bool Exported { get; set; }

		public string Theme { get; set; }

		public string Icon { get; set; }

		public bool NoHistory { get; set; }

		public SoftInput WindowSoftInputMode { get; set; }

		public bool AlwaysRetainTaskState { get; set; }

		public bool ClearTaskOnLaunch { get; set; }

		public bool ExcludeFromRecents { get; set; }

		public string TaskAffinity { get; set; }

		public Type ParentActivity { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed partial class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; private set; }

		public string[] Categories { get; set; }

		public string DataScheme { get; set; }

		public string DataHost { get; set; }

		public string DataMimeType { get; set; }

		public string Label { get; set; }

		public int Priority { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public sealed partial class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }

		public string Icon { get; set; }

		public string Theme { get; set; }

		public bool Debuggable { get; set; }

		public bool AllowBackup { get; set; }

		public bool LargeHeap { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
	public sealed partial class UsesPermissionAttribute : Attribute
	{
		public UsesPermissionAttribute() { }

		public UsesPermissionAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed partial class ServiceAttribute : Attribute
	{
		public string Name { get; set; }

		public string Label { get; set; }

		public bool Exported { get; set; }

		public bool Enabled { get; set; }
	}
}
