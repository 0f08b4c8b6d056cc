// The device's touch screen, keys and scanner: turns one action line into calls on the Android stand-in and draws the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using Lsjwzh.Widget.MaterialLoadingProgressBar;
using NetOpen.HotBitmapGG.Library;

namespace Device
{
	public class Phone
	{
		int toastsSeen;
		int intentsSeen;

		public int SettleTimeoutMs { get; set; } = 15000;

		public string Run(Action action)
		{
			string error = null;
			try
			{
				action();
			}
			catch (Exception ex)
			{
				error = "error: " + (ex.InnerException ?? ex).Message;
			}
			try
			{
				var deadline = DateTime.Now.AddMilliseconds(SettleTimeoutMs * 4);
				Host.Settle(SettleTimeoutMs);
				while (IsLoading() && DateTime.Now < deadline)
				{
					System.Threading.Thread.Sleep(50);
					Host.Settle(SettleTimeoutMs);
				}
			}
			catch (Exception ex)
			{
				error = (error == null ? "" : error + Environment.NewLine) + "error: " + (ex.InnerException ?? ex).Message;
			}
			var screen = Draw();
			return error == null ? screen : error + Environment.NewLine + screen;
		}

		static bool IsLoading()
		{
			var retry = (Host.Top as BelnoLix.LoadingActivity)?.FindViewById(Host.IdOf("goback"));
			return retry != null && retry.Visibility != ViewStates.Visible && !Host.Top.IsFinishing;
		}

		public string Do(string line)
		{
			var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string verb = parts[0];
			string arg = parts.Length > 1 ? parts[1] : null;
			string rest = parts.Length > 2 ? parts[2] : "";
			switch (verb)
			{
				case "screen":
					return Run(() => { });
				case "tap":
					return Run(() => Tap(Reach(arg)));
				case "type":
					return Run(() => Type(Reach(arg), rest));
				case "check":
					return Run(() => Check(Reach(arg)));
				case "ime":
					return Run(() => ImeAction(Find(arg)));
				case "item":
					return Run(() => Item(Reach(arg), int.Parse(rest), false));
				case "longitem":
					return Run(() => Item(Reach(arg), int.Parse(rest), true));
				case "key":
					return Run(() => Host.PressKey((Keycode)Enum.Parse(typeof(Keycode), arg, true)));
				case "menu":
					if (arg == null)
						return OpenMenu();
					return Run(() => { if (!Host.SelectMenu(Host.IdOf(arg))) throw new InvalidOperationException("no menu item " + arg); });
				case "dialog":
					return Run(() => Dialog(arg));
				case "scan":
					return Run(() => Scanner.Scan(line.Substring(5).Trim()));
				case "start":
					return Run(() => Start(arg, Extras(rest)));
				default:
					return "error: unknown action " + verb;
			}
		}

		// The options menu opened: the screen, then each visible item's id and title.
		string OpenMenu()
		{
			var items = new List<string>();
			var screen = Run(() =>
			{
				if (Host.Top?.OptionsMenu is Android.Views.Menu menu)
					items.AddRange(menu.Items.Where(i => i.IsVisible).Select(i => "[menu] " + (Host.NameOfId(i.ItemId) ?? i.ItemId.ToString()) + " \"" + i.Title + "\""));
			});
			return string.Join(Environment.NewLine, new[] { screen }.Concat(items));
		}

		// Past sign-in: once a sign-in has stored the user, starting the main flow continues the session as LoginActivity.ContinueSignIn does.
		static void Start(string activity, IDictionary<string, string> extras)
		{
			if ((activity == "LoadingForMain" || activity == "NewMainActivity") && DrameTia.Config.SalesmanId != 0)
				DrameTia.ElmetroActivityEx.loguedOut = false;
			Host.Start(activity, extras);
		}

		static IDictionary<string, string> Extras(string rest)
		{
			var extras = new Dictionary<string, string>();
			foreach (var pair in rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					extras[pair.Substring(0, eq)] = pair.Substring(eq + 1);
			}
			return extras;
		}

		// "ID/i/j": child j of child i of the view ID, for views the app builds in code without an id.
		public static View Find(string idName)
		{
			var path = idName.Split('/');
			if (path.Length > 1)
			{
				View parent = Find(path[0]);
				for (int i = 1; i < path.Length; i++)
				{
					var group = parent as ViewGroup;
					int index = int.Parse(path[i]);
					if (group == null || index < 0 || index >= group.ChildCount)
						throw new InvalidOperationException("no view " + idName + " on the screen");
					parent = group.GetChildAt(index);
				}
				return parent;
			}
			int id = Host.IdOf(idName);
			View view = Host.TopDialog?.FindViewById(id);
			if (view == null && Host.Top != null)
				view = Host.Top.FindViewById(id);
			if (view == null)
				throw new InvalidOperationException("no view " + idName + " on the screen");
			return view;
		}

		// A finger reaches only a view that is shown and enabled.
		static View Reach(string idName)
		{
			var view = Find(idName);
			if (!view.IsShown || !view.Enabled)
				throw new InvalidOperationException(idName + (view.IsShown ? " is disabled" : " is hidden"));
			return view;
		}

		// A touch lands on the view, or on the nearest parent that listens for clicks; inside a list row, on the row.
		static void Tap(View view)
		{
			for (var target = view; target != null; target = target.Parent as View)
			{
				if (target.HasOnClickListeners)
				{
					target.PerformClick();
					return;
				}
				if (target.Parent is AbsListView list)
				{
					list.ClickRow(list.IndexOfChild(target));
					return;
				}
			}
			view.PerformClick();
		}

		static void Type(View view, string text)
		{
			if (view is SearchView search)
			{
				search.SetQuery(text, true);
				return;
			}
			var tv = view as TextView ?? throw new InvalidOperationException(Host.NameOfId(view.Id) + " takes no text");
			tv.RequestFocus();
			tv.Text = text;
		}

		// The soft keyboard's action key (Search, Done, Go...) pressed in an entry: the action its android:imeOptions asks for.
		static void ImeAction(View view)
		{
			var tv = view as TextView ?? throw new InvalidOperationException(Host.NameOfId(view.Id) + " takes no text");
			var action = tv.ImeOptions == Android.Views.InputMethods.ImeAction.Unspecified ? Android.Views.InputMethods.ImeAction.Done : tv.ImeOptions;
			tv.OnEditorAction(action);
		}

		static void Check(View view)
		{
			var button = view as CompoundButton ?? throw new InvalidOperationException(Host.NameOfId(view.Id) + " is no check box");
			if (button is RadioButton)
				button.Checked = true;
			else
				button.Checked = !button.Checked;
		}

		static void Item(View view, int position, bool longPress)
		{
			if (view is Spinner spinner)
			{
				spinner.SetSelection(position);
				return;
			}
			var list = view as AbsListView ?? throw new InvalidOperationException(Host.NameOfId(view.Id) + " is no list");
			if (position < 0 || position >= list.Count)
				throw new InvalidOperationException("the list has no row " + position);
			if (longPress)
				list.LongClickRow(position);
			else
				list.ClickRow(position);
		}

		static void Dialog(string which)
		{
			var dialog = Host.TopDialog as AlertDialog ?? throw new InvalidOperationException("no dialog with buttons is showing");
			switch (which)
			{
				case "positive": dialog.PressButton(-1); break;
				case "negative": dialog.PressButton(-2); break;
				case "neutral": dialog.PressButton(-3); break;
				default: dialog.SelectItem(int.Parse(which)); break;
			}
		}

		public string Draw()
		{
			var sb = new StringBuilder();
			var top = Host.Top;
			if (top == null)
				sb.AppendLine("== (no activity)");
			else
			{
				sb.AppendLine("== " + top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : " \"" + top.Title + "\""));
				if (top.ContentView != null)
					DrawView(sb, top.ContentView, 1);
			}
			foreach (var dialog in Host.Dialogs.Where(d => d.IsShowing))
				DrawDialog(sb, dialog);
			for (; toastsSeen < Host.Toasts.Count; toastsSeen++)
				sb.AppendLine("[toast] " + Host.Toasts[toastsSeen]);
			for (; intentsSeen < Host.SystemIntents.Count; intentsSeen++)
				sb.AppendLine("[system] " + Describe(Host.SystemIntents[intentsSeen]));
			return sb.ToString().TrimEnd();
		}

		static string Describe(Android.Content.Intent intent)
		{
			var sb = new StringBuilder(intent.Action ?? "intent");
			if (intent.Extras != null)
				foreach (var key in intent.Extras.KeySet())
				{
					var value = intent.Extras.Get(key);
					var text = value is string[] arr ? string.Join(",", arr) : value?.ToString();
					sb.Append(" " + key + "=\"" + text + "\"");
				}
			return sb.ToString();
		}

		static void DrawDialog(StringBuilder sb, Dialog dialog)
		{
			if (dialog is ProgressDialog progress)
			{
				sb.AppendLine("[progress] " + progress.Title + " " + progress.Message);
				return;
			}
			sb.AppendLine("[dialog] " + dialog.GetType().Name);
			if (dialog is AlertDialog alert)
			{
				if (!string.IsNullOrEmpty(alert.Title))
					sb.AppendLine("  title: " + alert.Title);
				if (!string.IsNullOrEmpty(alert.Message))
					sb.AppendLine("  message: " + alert.Message);
				if (alert.Items != null)
					for (int i = 0; i < alert.Items.Length; i++)
						sb.AppendLine("  item " + i + ": " + alert.Items[i]);
				if (alert.ContentView != null)
					DrawView(sb, alert.ContentView, 1);
				foreach (var b in new[] { (-1, "positive"), (-2, "negative"), (-3, "neutral") })
				{
					var text = alert.ButtonText(b.Item1);
					if (text != null)
						sb.AppendLine("  button " + b.Item2 + ": " + text);
				}
			}
			else if (dialog.ContentView != null)
				DrawView(sb, dialog.ContentView, 1);
		}

		static void DrawView(StringBuilder sb, View view, int depth)
		{
			if (view.Id != View.NoId && view.Id != 0)
			{
				sb.Append(new string(' ', depth * 2));
				sb.Append(view.GetType().Name + " " + (Host.NameOfId(view.Id) ?? view.Id.ToString()));
				if (view is TextView tv && !(view is CompoundButton) && !string.IsNullOrEmpty(tv.Text))
					sb.Append(" \"" + tv.Text + "\"");
				if (view is CompoundButton cb)
					sb.Append((string.IsNullOrEmpty(cb.Text) ? "" : " \"" + cb.Text + "\"") + (cb.Checked ? " [x]" : " [ ]"));
				var progress = view switch
				{
					ProgressBar p => p.Progress + "/" + p.Max,
					CircleProgressBar c => c.Progress + "/" + c.Max,
					RingProgressBar r => r.Progress + "/" + r.Max,
					_ => null
				};
				if (progress != null)
					sb.Append(" [" + progress + "]");
				if (view.Visibility != ViewStates.Visible)
					sb.Append(" (" + view.Visibility.ToString().ToLowerInvariant() + ")");
				else if (!view.Enabled)
					sb.Append(" (disabled)");
				sb.AppendLine();
			}
			if (view.Visibility == ViewStates.Gone)
				return;
			if (view is AbsListView list)
			{
				var rows = list.LayoutRows();
				for (int i = 0; i < rows.Count; i++)
				{
					sb.Append(new string(' ', depth * 2 + 2) + "row " + i + ": ");
					sb.AppendLine(string.Join(" | ", Texts(rows[i])));
				}
				return;
			}
			if (view is Spinner spinner)
			{
				sb.AppendLine(new string(' ', depth * 2 + 2) + "selected: " + string.Join(" | ", Texts(spinner.SelectedView)));
				return;
			}
			if (view is ViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					DrawView(sb, group.GetChildAt(i), depth + 1);
		}

		static IEnumerable<string> Texts(View view)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				yield break;
			if (view is AbsListView list)
			{
				foreach (var row in list.LayoutRows())
					foreach (var t in Texts(row))
						yield return t;
				yield break;
			}
			if (view is CompoundButton cb)
				yield return (cb.Checked ? "[x] " : "[ ] ") + cb.Text;
			else if (view is TextView tv && !string.IsNullOrEmpty(tv.Text))
				yield return tv.Text;
			if (view is ViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					foreach (var t in Texts(group.GetChildAt(i)))
						yield return t;
		}
	}
}
