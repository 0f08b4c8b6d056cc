// Stand-in of Android's android.content.Intent: target component or action, flags, data and typed extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public partial class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionEdit = "android.intent.action.EDIT";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraCc = "android.intent.extra.CC";
		public const string ExtraBcc = "android.intent.extra.BCC";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		Bundle extras;
		readonly List<string> categories = new List<string>();

		public Intent() { }

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext, type);
		}

		public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type) : this(packageContext, type)
		{
			Action = action;
			Data = uri;
		}

		/// <summary>
		/// Package is not copied here, unlike Android's copy constructor, which keeps it along with
		/// the other fields.
		/// </summary>
		public Intent(Intent o)
		{
			Action = o.Action;
			Data = o.Data;
			Type = o.Type;
			Component = o.Component;
			Flags = o.Flags;
			categories.AddRange(o.categories);
			if (o.extras != null)
				extras = new Bundle(o.extras);
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public string DataString => Data?.ToString();

		public string Type { get; set; }

		public string Package { get; set; }

		public ComponentName Component { get; set; }

		public ActivityFlags Flags { get; set; }

		/// <summary>
		/// Never null here, while Android gives null until a category has been added.
		/// </summary>
		public ICollection<string> Categories => categories;

		public Bundle Extras => extras == null ? null : new Bundle(extras);

		Bundle MutableExtras => extras ?? (extras = new Bundle());

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			Type = null;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			Data = null;
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			Type = type;
			return this;
		}

		public Intent SetPackage(string packageName)
		{
			Package = packageName;
			return this;
		}

		public Intent SetClass(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext, type);
			return this;
		}

		public Intent SetClassName(string packageName, string className)
		{
			Component = new ComponentName(packageName, className);
			return this;
		}

		public Intent SetComponent(ComponentName component)
		{
			Component = component;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddCategory(string category)
		{
			if (!categories.Contains(category))
				categories.Add(category);
			return this;
		}

		public bool HasCategory(string category) => categories.Contains(category);

		public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

		public void RemoveExtra(string name) { extras?.Remove(name); }

		public Intent PutExtras(Bundle b)
		{
			MutableExtras.PutAll(b);
			return this;
		}

		public Intent PutExtras(Intent src)
		{
			if (src.extras != null)
				MutableExtras.PutAll(src.extras);
			return this;
		}

		Intent PutValue(string name, object value)
		{
			MutableExtras.Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, string value) => PutValue(name, value);

		public Intent PutExtra(string name, int value) => PutValue(name, value);

		public Intent PutExtra(string name, long value) => PutValue(name, value);

		public Intent PutExtra(string name, bool value) => PutValue(name, value);

		public Intent PutExtra(string name, double value) => PutValue(name, value);

		public Intent PutExtra(string name, float value) => PutValue(name, value);

		public Intent PutExtra(string name, short value) => PutValue(name, value);

		public Intent PutExtra(string name, char value) => PutValue(name, value);

		public Intent PutExtra(string name, sbyte value) => PutValue(name, value);

		public Intent PutExtra(string name, string[] value) => PutValue(name, value);

		public Intent PutExtra(string name, int[] value) => PutValue(name, value);

		public Intent PutExtra(string name, long[] value) => PutValue(name, value);

		public Intent PutExtra(string name, bool[] value) => PutValue(name, value);

		public Intent PutExtra(string name, double[] value) => PutValue(name, value);

		public Intent PutExtra(string name, byte[] value) => PutValue(name, value);

		public Intent PutExtra(string name, Bundle value) => PutValue(name, value);

		public Intent PutExtra(string name, IParcelable value) => PutValue(name, value);

		public Intent PutExtra(string name, Java.IO.ISerializable value) => PutValue(name, value);

		public Intent PutExtra(string name, Java.Lang.ICharSequence value) => PutValue(name, value);

		public Intent PutStringArrayListExtra(string name, IList<string> value) => PutValue(name, value);

		public Intent PutIntegerArrayListExtra(string name, IList<Java.Lang.Integer> value) => PutValue(name, value);

		public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => PutValue(name, value);

		public string GetStringExtra(string name) => extras?.GetString(name);

		public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);

		public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);

		public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);

		public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);

		public float GetFloatExtra(string name, float defaultValue) => extras == null ? defaultValue : extras.GetFloat(name, defaultValue);

		public short GetShortExtra(string name, short defaultValue) => extras == null || !extras.ContainsKey(name) ? defaultValue : extras.GetShort(name);

		public char GetCharExtra(string name, char defaultValue) => extras == null || !extras.ContainsKey(name) ? defaultValue : extras.GetChar(name);

		public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);

		public int[] GetIntArrayExtra(string name) => extras?.GetIntArray(name);

		public long[] GetLongArrayExtra(string name) => extras?.GetLongArray(name);

		public bool[] GetBooleanArrayExtra(string name) => extras?.GetBooleanArray(name);

		public double[] GetDoubleArrayExtra(string name) => extras?.GetDoubleArray(name);

		public byte[] GetByteArrayExtra(string name) => extras?.GetByteArray(name);

		public IList<string> GetStringArrayListExtra(string name) => extras?.GetStringArrayList(name);

		public IList<Java.Lang.Integer> GetIntegerArrayListExtra(string name) => extras?.GetIntegerArrayList(name);

		public Bundle GetBundleExtra(string name) => extras?.GetBundle(name);

		public Java.IO.ISerializable GetSerializableExtra(string name) => extras?.GetSerializable(name);

		public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);

		public Java.Lang.ICharSequence GetCharSequenceExtra(string name) => extras?.GetCharSequence(name);

		/// <summary>
		/// Android skips a null title and also moves the target's URI grant flags and clip data
		/// onto the chooser, while this stub only stores both extras.
		/// </summary>
		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());

		/// <summary>
		/// Android writes cmp= as package and class, adds pkg=, and shows only (has extras), while
		/// here cmp= holds the class name alone, pkg= is left out and the extras are printed in
		/// full.
		/// </summary>
		public override string ToString()
		{
			var parts = new List<string>();
			if (Action != null)
				parts.Add("act=" + Action);
			if (categories.Count > 0)
				parts.Add("cat=[" + string.Join(",", categories) + "]");
			if (Data != null)
				parts.Add("dat=" + Data);
			if (Type != null)
				parts.Add("typ=" + Type);
			if (Flags != 0)
				parts.Add("flg=0x" + ((int)Flags).ToString("x"));
			if (Component != null)
				parts.Add("cmp=" + Component.ClassName);
			if (extras != null)
				parts.Add("extras=" + extras);
			return "Intent { " + string.Join(" ", parts) + " }";
		}
	}

	public partial class ComponentName : Java.Lang.Object, IParcelable
	{
		/// <summary>
		/// ClassName is the .NET full type name here, where Xamarin gives the Java name the type is
		/// registered under, and a null context falls back to the host package instead of failing.
		/// </summary>
		public ComponentName(Context context, Type type)
		{
			PackageName = context?.PackageName ?? Android.App.Host.PackageName;
			ActivityType = type;
			ClassName = type.FullName;
		}

		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public ComponentName(Context context, string className) : this(context?.PackageName, className) { }

		public string PackageName { get; private set; }

		public string ClassName { get; private set; }

		/// <summary>
		/// Gives the part after the last dot, so com.app.Foo gives Foo, while Android gives .Foo
		/// when the class sits inside the package and the full name otherwise.
		/// </summary>
		public string ShortClassName => ClassName?.Substring(ClassName.LastIndexOf('.') + 1);

		public Type ActivityType { get; private set; }

		public string FlattenToString() => PackageName + "/" + ClassName;
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		GrantWriteUriPermission = 2,
		FromBackground = 4,
		DebugLogResolution = 8,
		ExcludeStoppedPackages = 16,
		IncludeStoppedPackages = 32,
		GrantPersistableUriPermission = 64,
		GrantPrefixUriPermission = 128,
		RequireNonBrowser = 1024,
		RequireDefault = 512,
		DebugTriagedMissing = 256,
		MatchExternal = 2048,
		LaunchAdjacent = 4096,
		RetainInRecents = 8192,
		TaskOnHome = 16384,
		ClearTask = 32768,
		NoAnimation = 65536,
		ReorderToFront = 131072,
		NoUserAction = 262144,
		PreviousIsTop = 16777216,
		ExcludeFromRecents = 8388608,
		BroughtToFront = 4194304,
		ResetTaskIfNeeded = 2097152,
		LaunchedFromHistory = 1048576,
		ClearWhenTaskReset = 524288,
		NewDocument = 524288,
		MultipleTask = 134217728,
		ClearTop = 67108864,
		ForwardResult = 33554432,
		NewTask = 268435456,
		NoHistory = 1073741824,
		SingleTop = 536870912
	}
}
