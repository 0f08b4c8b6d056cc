// Stand-in of Android's android.content.Context: resources, preferences, files and system services of the hosted app.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Content
{
	public partial class Context : Java.Lang.Object
	{
		public virtual Resources Resources => Resources.Instance;

		public virtual Context ApplicationContext => Application.Context;

		public virtual string PackageName => Host.PackageName;

		public virtual PackageManager PackageManager => PackageManager.Instance;

		public virtual Java.IO.File FilesDir => Host.DataFolder("files");

		public virtual Java.IO.File CacheDir => Host.DataFolder("cache");

		public virtual Java.IO.File GetExternalFilesDir(string type)
		{
			return type == null ? Host.DataFolder("external/files") : Host.DataFolder("external/files/" + type);
		}

		public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Host.DataFolder("app_" + name);

		public virtual Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Host.DataFolder("databases"), name);

		public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public string GetString(int resId) => Resources.GetString(resId);

		public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

		public Java.Lang.ICharSequence GetText(int resId) => new Java.Lang.String(Resources.GetString(resId));

		public virtual Android.Graphics.Color GetColor(int id) => Resources.GetColor(id);

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Open(name);
		}

		public virtual object GetSystemService(string name) => SystemServices.Get(this, name);

		/// <summary>
		/// Every permission reports Granted in this stub, unlike Android, which returns Denied for
		/// a permission the app has not been given.
		/// </summary>
		public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

		public virtual Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;

		public virtual void StartActivity(Intent intent)
		{
			Host.StartActivity(this as Activity, intent, -1, null);
		}

		public virtual void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		/// <summary>
		/// The options bundle is ignored here, while Android applies it to the launch.
		/// </summary>
		public virtual void StartActivity(Intent intent, Bundle options)
		{
			StartActivity(intent);
		}

		public virtual void SendBroadcast(Intent intent)
		{
			Host.SystemIntents.Add(intent);
		}

		public virtual ComponentName StartService(Intent service)
		{
			Host.SystemIntents.Add(service);
			return service.Component;
		}

		/// <summary>
		/// Always true here, while Android returns false when no such service was running.
		/// </summary>
		public virtual bool StopService(Intent service) => true;
	}

	public partial class ContextWrapper : Context
	{
		public ContextWrapper() { }

		public ContextWrapper(Context baseContext) { BaseContext = baseContext; }

		public Context BaseContext { get; private set; }
	}

	public enum FileCreationMode
	{
		Private = 0,
		WorldReadable = 1,
		WorldWriteable = 2,
		Append = 32768,
		MultiProcess = 4
	}
}
