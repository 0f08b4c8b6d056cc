// Stand-in of the Android system around the app: the activity stack, the UI thread's message queue, windows (dialogs, toasts) and the app's resources and data folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public static partial class Host
	{
		static readonly object gate = new object();
		static readonly LinkedList<Action> queue = new LinkedList<Action>();
		static readonly List<KeyValuePair<DateTime, Action>> delayed = new List<KeyValuePair<DateTime, Action>>();
		static readonly List<Activity> stack = new List<Activity>();
		static readonly List<Dialog> dialogs = new List<Dialog>();
		static int uiThreadId = -1;
		static string packageName;
		static Dictionary<string, int> idByName;
		static Dictionary<int, string> nameById;

		public static Assembly App { get; private set; }

		public static string DataDir { get; private set; }

		public static string ResourcesDir { get; private set; }

		public static List<string> Toasts { get; } = new List<string>();

		public static List<Intent> SystemIntents { get; } = new List<Intent>();

		public static IReadOnlyList<Activity> Stack => stack.AsReadOnly();

		public static Activity Top => stack.Count == 0 ? null : stack[stack.Count - 1];

		public static void Boot(Assembly app, string dataDir)
		{
			App = app;
			DataDir = System.IO.Path.GetFullPath(dataDir);
			System.IO.Directory.CreateDirectory(DataDir);
			ResourcesDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(app.Location), "Resources");
			System.Environment.SetEnvironmentVariable("HOME", DataDir);
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(DataDir, "Documents"));
			packageName = null;
			idByName = null;
			nameById = null;
			AppResources.Reset();
			SharedPreferences.CloseAll();
			Reset();
			uiThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public static string PackageName
		{
			get
			{
				if (packageName == null)
					packageName = AppManifest.Attribute("manifest", "package") ?? App?.GetName().Name?.ToLowerInvariant() ?? "app";
				return packageName;
			}
		}

		internal static Java.IO.File DataFolder(string relative)
		{
			var path = System.IO.Path.Combine(DataDir ?? System.IO.Path.GetTempPath(), relative);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		internal static bool IsUiThread => Thread.CurrentThread.ManagedThreadId == uiThreadId;

		static void EnterUiThread()
		{
			uiThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public static void Reset()
		{
			lock (gate)
			{
				queue.Clear();
				delayed.Clear();
				dialogs.Clear();
			}
			for (int i = stack.Count - 1; i >= 0; i--)
			{
				try
				{
					Destroy(stack[i]);
				}
				catch (Exception)
				{
				}
			}
			stack.Clear();
			Toasts.Clear();
			SystemIntents.Clear();
		}

		/// <summary>
		/// Posted actions run only inside Settle, on the thread that calls it; Android's main
		/// looper runs them by itself as soon as they are due.
		/// </summary>
		public static void Post(Action action)
		{
			lock (gate)
			{
				queue.AddLast(action);
				Monitor.PulseAll(gate);
			}
		}

		internal static void PostDelayed(Action action, long delayMillis)
		{
			lock (gate)
			{
				delayed.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(delayMillis), action));
				Monitor.PulseAll(gate);
			}
		}

		static Action NextAction(out bool pendingDelayed)
		{
			lock (gate)
			{
				var now = DateTime.UtcNow;
				for (int i = 0; i < delayed.Count; i++)
				{
					if (delayed[i].Key <= now)
					{
						queue.AddLast(delayed[i].Value);
						delayed.RemoveAt(i--);
					}
				}
				pendingDelayed = delayed.Count > 0;
				if (queue.Count == 0)
					return null;
				var action = queue.First.Value;
				queue.RemoveFirst();
				return action;
			}
		}

		public static bool Settle(int timeoutMs = 5000)
		{
			EnterUiThread();
			var clock = Stopwatch.StartNew();
			var quietSince = clock.ElapsedMilliseconds;
			while (clock.ElapsedMilliseconds < timeoutMs)
			{
				var action = NextAction(out bool pendingDelayed);
				if (action != null)
				{
					action();
					quietSince = clock.ElapsedMilliseconds;
					continue;
				}
				if (pendingDelayed || ProgressShowing)
					quietSince = clock.ElapsedMilliseconds;
				else if (clock.ElapsedMilliseconds - quietSince >= 100)
					return true;
				lock (gate)
				{
					if (queue.Count == 0)
						Monitor.Wait(gate, 10);
				}
			}
			return false;
		}

		static bool ProgressShowing
		{
			get
			{
				lock (gate)
					return dialogs.Any(d => d is ProgressDialog && d.IsShowing);
			}
		}

		// The topmost showing dialog of the activity on top (dialogs of covered activities are hidden behind it).
		public static Dialog TopDialog
		{
			get
			{
				var top = Top;
				lock (gate)
					return dialogs.LastOrDefault(d => d.IsShowing && (d.Owner == null || d.Owner == top));
			}
		}

		public static IReadOnlyList<Dialog> Dialogs
		{
			get
			{
				lock (gate)
					return dialogs.Where(d => d.IsShowing).ToList();
			}
		}

		internal static void ShowDialog(Dialog dialog)
		{
			lock (gate)
			{
				dialogs.Remove(dialog);
				dialogs.Add(dialog);
				Monitor.PulseAll(gate);
			}
		}

		internal static void RemoveDialog(Dialog dialog)
		{
			lock (gate)
			{
				dialogs.Remove(dialog);
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>
		/// The text stays in Toasts until Reset, and nothing is shown or timed out; an Android
		/// toast shows for a short time and then disappears.
		/// </summary>
		internal static void AddToast(string text)
		{
			lock (gate)
				Toasts.Add(text);
		}

		// Activities

		public static Activity Launch()
		{
			EnterUiThread();
			var main = ActivityTypes().FirstOrDefault(t => ActivityAttributeOf(t)?.MainLauncher == true);
			if (main == null)
				throw new InvalidOperationException("No activity of " + App?.GetName().Name + " has [Activity(MainLauncher = true)].");
			var intent = new Intent(Intent.ActionMain);
			intent.AddCategory(Intent.CategoryLauncher);
			intent.SetComponent(new ComponentName(PackageName, main.FullName));
			intent.AddFlags(ActivityFlags.NewTask);
			DoStart(null, intent, -1);
			return Top;
		}

		public static Activity Start(string activityName, IDictionary<string, string> extras = null)
		{
			EnterUiThread();
			var type = FindActivityType(activityName);
			if (type == null)
				throw new ActivityNotFoundException("Unable to find activity " + activityName);
			var intent = new Intent();
			intent.SetComponent(new ComponentName(PackageName, type.FullName));
			intent.AddFlags(ActivityFlags.NewTask);
			if (extras != null)
			{
				foreach (var kv in extras)
				{
					if (int.TryParse(kv.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int i))
						intent.PutExtra(kv.Key, i);
					else
						intent.PutExtra(kv.Key, kv.Value);
				}
			}
			DoStart(null, intent, -1);
			return Top;
		}

		/// <summary>
		/// An intent that no activity of the app resolves is kept in SystemIntents, and the call
		/// returns without error; Android throws ActivityNotFoundException when no installed
		/// activity matches. A resolved start is posted, so it takes effect on the next Settle.
		/// </summary>
		internal static void StartActivity(Activity caller, Intent intent, int requestCode, Bundle options)
		{
			if (intent == null)
				throw new ArgumentNullException(nameof(intent));
			var copy = new Intent(intent);
			if (ResolveActivity(copy) == null)
			{
				lock (gate)
					SystemIntents.Add(copy);
				return;
			}
			Post(() => DoStart(caller, copy, requestCode));
		}

		internal static void FinishActivity(Activity activity)
		{
			Post(() => DoFinish(activity));
		}

		static Type[] activityTypes;
		static Assembly activityTypesOf;

		static IEnumerable<Type> ActivityTypes()
		{
			if (App == null)
				return Enumerable.Empty<Type>();
			if (activityTypesOf == App)
				return activityTypes;
			Type[] types;
			try
			{
				types = App.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			activityTypes = types.Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
			activityTypesOf = App;
			return activityTypes;
		}

		internal static ActivityAttribute ActivityAttributeOf(Type t) => t.GetCustomAttribute<ActivityAttribute>(false);

		static Type FindActivityType(string name)
		{
			var types = ActivityTypes().ToList();
			return types.FirstOrDefault(t => t.FullName == name)
				?? types.FirstOrDefault(t => ActivityAttributeOf(t)?.Name == name)
				?? types.FirstOrDefault(t => t.Name == name)
				?? types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		internal static Type ResolveActivity(Intent intent)
		{
			var component = intent.Component;
			if (component != null)
			{
				if (component.ActivityType != null)
					return component.ActivityType;
				return FindActivityType(component.ClassName);
			}
			if (intent.Action == null)
				return null;
			foreach (var t in ActivityTypes())
			{
				foreach (var filter in t.GetCustomAttributes<IntentFilterAttribute>(false))
				{
					if (filter.Actions == null || !filter.Actions.Contains(intent.Action))
						continue;
					if (intent.Categories.All(c => filter.Categories != null && filter.Categories.Contains(c)))
						return t;
				}
			}
			return null;
		}

		internal static string LabelOf(Type t)
		{
			var label = ActivityAttributeOf(t)?.Label;
			if (label == null)
				label = AppManifest.Attribute("application", "android:label");
			return AppResources.ResolveText(label);
		}

		static void DoStart(Activity caller, Intent intent, int requestCode)
		{
			var type = ResolveActivity(intent);
			if (type == null)
			{
				lock (gate)
					SystemIntents.Add(intent);
				return;
			}
			if (intent.Component == null || intent.Component.ActivityType == null)
				intent.SetComponent(new ComponentName((Context)null, type));
			var mode = ActivityAttributeOf(type)?.LaunchMode ?? LaunchMode.Multiple;
			var flags = intent.Flags;
			// SingleInstance is treated like SingleTask inside the one stack; Android gives a
			// singleInstance activity a task of its own.
			bool reuseMode = mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance;
			bool singleTop = flags.HasFlag(ActivityFlags.SingleTop) || mode == LaunchMode.SingleTop || reuseMode;
			bool clearTop = flags.HasFlag(ActivityFlags.ClearTop) || reuseMode;

			if (flags.HasFlag(ActivityFlags.ClearTask) && flags.HasFlag(ActivityFlags.NewTask))
			{
				PauseTop();
				var all = stack.ToList();
				stack.Clear();
				Create(type, intent, null, -1);
				for (int i = all.Count - 1; i >= 0; i--)
					Destroy(all[i]);
				return;
			}

			if (clearTop)
			{
				var existing = stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
				if (existing != null)
				{
					PauseTop();
					int index = stack.IndexOf(existing);
					var above = stack.Skip(index + 1).ToList();
					stack.RemoveRange(index + 1, stack.Count - index - 1);
					for (int i = above.Count - 1; i >= 0; i--)
						Remove(above[i]);
					if (singleTop)
					{
						existing.PerformNewIntent(intent);
						ResumeTop();
					}
					else
					{
						Remove(existing);
						Create(type, intent, caller, requestCode);
						Destroy(existing);
					}
					for (int i = above.Count - 1; i >= 0; i--)
						Destroy(above[i]);
					return;
				}
			}
			else if (singleTop && Top != null && Top.GetType() == type && !Top.IsFinishing)
			{
				var top = Top;
				if (top.LifeState == Activity.State.Resumed)
					top.PerformPause();
				top.PerformNewIntent(intent);
				ResumeTop();
				return;
			}
			Create(type, intent, caller, requestCode);
		}

		static void PauseTop()
		{
			var top = Top;
			if (top != null && top.LifeState == Activity.State.Resumed)
				top.PerformPause();
		}

		static void Create(Type type, Intent intent, Activity caller, int requestCode)
		{
			var previous = Top;
			PauseTop();
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			activity.Title = LabelOf(type);
			if (requestCode >= 0 && caller != null)
			{
				activity.ResultTo = caller;
				activity.RequestCode = requestCode;
			}
			stack.Add(activity);
			activity.PerformCreate(null);
			if (!activity.IsFinishing)
			{
				activity.PerformStart();
				activity.PerformPostCreate(null);
				if (!activity.IsFinishing && Top == activity)
					activity.PerformResume();
			}
			if (!activity.IsFinishing && previous != null && previous != activity && previous.LifeState == Activity.State.Paused && !previous.IsFinishing && stack.Contains(previous))
				previous.PerformStop();
		}

		static void ResumeTop()
		{
			var top = Top;
			if (top == null || top.IsFinishing)
				return;
			if (top.LifeState == Activity.State.Stopped)
			{
				top.PerformRestart();
				top.PerformStart();
			}
			while (top.PendingResults.Count > 0)
			{
				var result = top.PendingResults[0];
				top.PendingResults.RemoveAt(0);
				result();
			}
			if (top.LifeState != Activity.State.Resumed && Top == top)
				top.PerformResume();
		}

		// Takes an activity off the stack and hands its result to the activity that asked for it.
		static void Remove(Activity activity)
		{
			stack.Remove(activity);
			var to = activity.ResultTo;
			if (to != null && activity.RequestCode >= 0 && stack.Contains(to))
			{
				int code = activity.RequestCode;
				var result = activity.ResultCode;
				var data = activity.ResultData;
				to.PendingResults.Add(() => to.DeliverResult(code, result, data));
			}
		}

		static void Destroy(Activity activity)
		{
			if (activity.LifeState == Activity.State.Destroyed)
				return;
			if (activity.LifeState == Activity.State.Resumed)
				activity.PerformPause();
			if (activity.LifeState == Activity.State.Started || activity.LifeState == Activity.State.Paused)
				activity.PerformStop();
			activity.IsFinishing = true;
			// Dialogs that are still showing are dismissed, so their dismiss listeners run;
			// Android instead reports a leaked window and removes it without calling them.
			foreach (var d in Dialogs.Where(d => d.Owner == activity).ToList())
				d.Dismiss();
			activity.PerformDestroy();
		}

		static void DoFinish(Activity activity)
		{
			if (!stack.Contains(activity))
			{
				Destroy(activity);
				return;
			}
			bool wasTop = activity == Top;
			if (activity.LifeState == Activity.State.Resumed)
				activity.PerformPause();
			Remove(activity);
			if (wasTop)
			{
				Post(() =>
				{
					ResumeTop();
					Destroy(activity);
				});
			}
			else
				Destroy(activity);
		}

		// Input

		public static bool PressKey(Keycode key)
		{
			EnterUiThread();
			var dialog = TopDialog;
			if (dialog != null)
				return dialog.HandleKey(key);
			var top = Top;
			if (top == null)
				return false;
			top.OnUserInteraction();
			bool handled = top.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, key));
			handled |= top.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, key));
			return handled;
		}

		public static bool SelectMenu(int itemId)
		{
			EnterUiThread();
			var top = Top;
			if (top == null)
				return false;
			IMenuItem item = top.OptionsMenu?.FindItem(itemId);
			if (item == null && itemId == Android.Resource.Id.Home)
				item = new MenuItem(null, itemId, 0, 0, "");
			if (item == null || !item.IsEnabled)
				return false;
			if (item.HasSubMenu)
				return true;
			if (item is MenuItem mi && mi.InvokeClick())
				return true;
			return top.OnMenuItemSelected(0, item);
		}

		// Resource.Id reflection

		static void LoadIds()
		{
			if (idByName != null)
				return;
			var byName = new Dictionary<string, int>();
			var byId = new Dictionary<int, string>();
			foreach (var kv in AppResources.Constants("Id"))
			{
				byName[kv.Key] = kv.Value;
				if (!byId.ContainsKey(kv.Value))
					byId[kv.Value] = kv.Key;
			}
			foreach (var f in typeof(Android.Resource.Id).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (f.FieldType != typeof(int))
					continue;
				int v = (int)f.GetValue(null);
				string name = "android:" + f.Name;
				byName[name] = v;
				if (!byId.ContainsKey(v))
					byId[v] = name;
			}
			nameById = byId;
			idByName = byName;
		}

		public static int IdOf(string idName)
		{
			LoadIds();
			if (idName.StartsWith("@+id/"))
				idName = idName.Substring(5);
			else if (idName.StartsWith("@id/"))
				idName = idName.Substring(4);
			else if (idName.StartsWith("@android:id/"))
				idName = "android:" + idName.Substring(12);
			return idByName.TryGetValue(idName, out int id) ? id : 0;
		}

		public static string NameOfId(int id)
		{
			LoadIds();
			return nameById.TryGetValue(id, out var name) ? name : null;
		}
	}
}
