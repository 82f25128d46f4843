// The stand-in for the screen and the finger: runs MainActivity on the main looper as Android does, shows the current page as text
// and carries out typed commands on it (tap, type, pick, toggle, answer, back, background, foreground, open, attach, push, drag, key, location, show). The program and the tests share it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using MiroBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Screen = Xamarin.Forms.Platform.Android.Screen;

namespace MiroBex.Host
{
	public sealed class HostSession : IDisposable
	{
		// One thing on the screen that a person can read or touch.
		sealed class Item
		{
			public string Handle, Kind, Text;
			public object Target;
			public ListView List;
			public int Group, Index;
		}

		static readonly object sync = new object();
		static Thread mainThread;
		static HostSession current;

		// the runtime the app ships on maps Windows' C library (memcpy of MiroBex.Droid's media paths) to the C library: so does its start here
		static HostSession() => System.Runtime.InteropServices.NativeLibrary.SetDllImportResolver(typeof(MainActivity).Assembly,
			(name, assembly, path) => name == "msvcrt.dll" ? System.Runtime.InteropServices.NativeLibrary.Load("libc.so.6") : IntPtr.Zero);

		readonly Instrumentation instrumentation = new Instrumentation();
		readonly Action<string> output;
		readonly List<string> shown = new List<string>();
		List<Item> items = new List<Item>();
		bool foreground;

		public MainActivity Activity { get; private set; }
		public List<Exception> Errors { get; } = new List<Exception>();

		// Creates MainActivity (with an attend link as its start intent, if given) and runs it to the foreground.
		public HostSession(string link = null, Action<string> output = null)
		{
			this.output = output ?? (s => { });
			// Android starts the app's process with its home in the app's files folder: its application data folder is the device's own
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, ".config")).FullName);
			StartMainThread();
			current = this;
			Screen.Shown += OnShown;
			Run(() =>
			{
				Activity = new MainActivity();
				if (link != null)
				{
					Activity.Intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
				}
				instrumentation.CallActivityOnCreate(Activity, null);
				instrumentation.CallActivityOnStart(Activity);
				instrumentation.CallActivityOnResume(Activity);
				foreground = true;
			});
		}

		// Android's main thread: its looper runs until quit; an exception that ends it is reported and the loop goes on.
		static void StartMainThread()
		{
			lock (sync)
			{
				if (mainThread != null)
				{
					return;
				}
				var ready = new ManualResetEventSlim();
				mainThread = new Thread(() =>
				{
					Looper.PrepareMainLooper();
					ready.Set();
					while (true)
					{
						try
						{
							Looper.Loop();
							return;
						}
						catch (Exception e)
						{
							current?.Errors.Add(e);
							current?.output("error: " + e);
						}
					}
				}) { Name = "main", IsBackground = true };
				mainThread.Start();
				ready.Wait();
			}
		}

		void OnShown(string line)
		{
			lock (shown)
			{
				shown.Add(line);
			}
			output("[" + line + "]");
		}

		// Runs f on the main thread and returns its result.
		public T Run<T>(Func<T> f)
		{
			if (Looper.MainLooper.IsCurrentThread)
			{
				return f();
			}
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			new Handler(Looper.MainLooper).Post(() =>
			{
				try
				{
					done.SetResult(f());
				}
				catch (Exception e)
				{
					done.SetException(e);
				}
			});
			if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
			{
				throw new TimeoutException("the main thread does not answer");
			}
			return done.Task.GetAwaiter().GetResult();
		}

		public void Run(Action a) => Run(() => { a(); return 0; });

		// Carries out one typed line; returns what to print (the screen for show, else nothing or an error).
		public string Command(string line)
		{
			string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			string rest = w.Length > 1 ? w[1].Trim() : "";
			string[] two = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			string arg = two.Length > 1 ? two[1] : "";
			switch (w.FirstOrDefault())
			{
				case null: return null;
				case "show": return Show();
				case "tap": Tap(rest); return null;
				case "type": Type(two[0], arg); return null;
				case "pick": Pick(two[0], arg); return null;
				case "toggle": Toggle(rest); return null;
				case "answer": return Answer(rest) ? null : "nothing to answer with " + rest;
				case "back": Back(); return null;
				case "background": Background(); return null;
				case "foreground": Foreground(); return null;
				case "open": Open(rest); return null;
				case "attach": Attach(rest); return null;
				case "push": Push(rest); return null;
				case "drag": Drag(two[0], arg); return null;
				case "key": return Key(rest) ? null : "no such key: " + rest;
				case "location": return Android.Locations.LocationManager.Fix(Number(two[0]), Number(arg)) > 0 ? null : "no one waits for a position";
				default: return "commands: show, tap <handle>, type <handle> <text>, pick <handle> <item>, toggle <handle>, answer <button>, back, background, foreground, open <url>, attach usb-camera, push <payload>, drag <handle> <x,y> <x,y>..., key <name>, location <latitude> <longitude>, quit";
			}
		}

		// The page on top, its title, each visible element (handle, kind, text), and the dialogs waiting for an answer.
		public string Show() => Render(true);

		string Render(bool dialogs) => Run(() =>
		{
			var page = TopPage();
			items = new List<Item>();
			var text = new StringBuilder("== " + (page?.Title ?? "") + " (" + page?.GetType().Name + ")\n");
			if (page != null)
			{
				foreach (var t in page.ToolbarItems)
				{
					Add("menu", Quote(t.Text), t);
				}
				Walk(page);
			}
			lock (NotificationManagerCompat.Posted)
			{
				foreach (var n in NotificationManagerCompat.Posted)
				{
					Add("notification", Quote(n.Value.ToString()), n);
				}
			}
			var used = new HashSet<string>();
			foreach (var i in items)
			{
				if (i.Handle == null || !used.Add(i.Handle))
				{
					i.Handle = (items.IndexOf(i) + 1).ToString();
				}
				text.Append("  ").Append(i.Handle.PadRight(22)).Append(' ').Append(i.Kind.PadRight(7)).Append(' ').Append(i.Text).Append('\n');
			}
			if (dialogs)
			{
				text.Append(Media(page));
			}
			foreach (var d in dialogs ? Screen.Dialogs : new ScreenDialog[0])
			{
				text.Append("  ! ").Append(d).Append('\n');
			}
			return text.ToString();
		});

		// What the speaker plays, and the frames each video view has drawn (with show only: they change all the time).
		static string Media(Page page)
		{
			var text = new StringBuilder();
			if (Android.Media.AudioTrack.Sound != null)
			{
				text.Append("  speaker: playing ").Append(Android.Media.AudioTrack.Sound).Append('\n');
			}
			foreach (var e in page == null ? new Element[0] : Descendants(page))
			{
				if (e is View v && !(v is Layout) && Platform.GetRenderer(v)?.View is Android.Views.View native && Drew(native) is Android.Views.View drew)
				{
					text.Append("  video ").Append(Name(v) ?? v.GetType().Name).Append(": ").Append(drew.FramesDrawn).Append(" frames of ").Append(drew.FrameSize).Append(" drawn\n");
				}
			}
			return text.ToString();
		}

		static Android.Views.View Drew(Android.Views.View v)
		{
			var group = v.FramesDrawn > 0 ? null : v as Android.Views.ViewGroup;
			for (int i = 0; i < (group?.ChildCount ?? 0); i++)
			{
				if (Drew(group.GetChildAt(i)) is Android.Views.View drew)
				{
					return drew;
				}
			}
			return v.FramesDrawn > 0 ? v : null;
		}

		static Page TopPage()
		{
			var app = Xamarin.Forms.Application.Current;
			Page page = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;
			while (true)
			{
				switch (page)
				{
					case NavigationPage n: page = n.CurrentPage; break;
					case TabbedPage t: page = t.CurrentPage; break;
					case FlyoutPage f: page = f.IsPresented ? f.Flyout : f.Detail; break;
					default: return page;
				}
			}
		}

		void Walk(Element e)
		{
			if (e is VisualElement v && (!v.IsVisible || (v.Width >= 0 && v.Width <= 1) || (v.Height >= 0 && v.Height <= 1)))
			{
				return;
			}
			bool tappable = e is View view && view.GestureRecognizers.Any(g => g is TapGestureRecognizer);
			switch (e)
			{
				case Label l:
					string t = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
					if (!string.IsNullOrWhiteSpace(t) || tappable)
					{
						Add(tappable ? "link" : "label", Quote(t), e);
					}
					return;
				case Button b: Add("button", b.Text != null ? Quote(b.Text) : "(" + b.ImageSource + ")", e); return;
				case ImageButton ib: Add("button", "(" + ib.Source + ")", e); return;
				case Entry en: Add("entry", Quote(en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text) + Hint(en.Placeholder), e); return;
				case Editor ed: Add("entry", Quote(ed.Text) + Hint(ed.Placeholder), e); return;
				case SearchBar sb: Add("entry", Quote(sb.Text) + Hint(sb.Placeholder), e); return;
				case Picker p: Add("picker", Quote(p.SelectedItem != null ? p.ItemDisplayBinding == null ? p.SelectedItem.ToString() : p.Items[p.SelectedIndex] : "") + Hint(p.Title) + " of: " + string.Join(" | ", p.Items), e); return;
				case Switch sw: Add("switch", sw.IsToggled ? "on" : "off", e); return;
				case CheckBox cb: Add("switch", cb.IsChecked ? "on" : "off", e); return;
				case Slider sl: Add("slider", sl.Value.ToString("0.##"), e); return;
				case ActivityIndicator ai: if (ai.IsRunning) Add("busy", "", e); return;
				case Image im: if (tappable) Add("image", "(" + im.Source + ")", e); return;
				case WebView wv: Add("web", wv.Source is HtmlWebViewSource h ? Quote(Regex.Replace(Regex.Replace(h.Html ?? "", "<[^>]+>", " "), "\\s+", " ").Trim()) : (wv.Source as UrlWebViewSource)?.Url, e); return;
				case ListView lv: WalkList(lv); return;
				case NControl.Abstractions.NControlView nc: Add("drawing", Drawn(nc), e); break;
			}
			if (tappable && e is Layout)
			{
				Add("area", "", e);
			}
			foreach (var child in ((IElementController)e).LogicalChildren.ToList())
			{
				Walk(child);
			}
		}

		// Each row of a list (grouped lists: each group's title, then its rows), with what its cell shows.
		void WalkList(ListView lv)
		{
			Add("list", "", lv);
			var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
			var groups = lv.IsGroupingEnabled ? Enumerable.Range(0, cells.Count).Select(g => cells.GetGroup(g)).ToList() : new List<ITemplatedItemsList<Cell>> { cells };
			for (int g = 0; g < groups.Count; g++)
			{
				if (lv.IsGroupingEnabled)
				{
					// a header is tapped where it answers taps (Android's list does not select a header row); it is named as a row is
					var header = cells[g];
					object tapped = (header as ViewCell)?.View is View hv ? Descendants(hv).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.Any(r => r is TapGestureRecognizer)) : null;
					Add("group", Quote(CellText(header)) + Selected(lv, header), tapped ?? header).Handle = Name(header);
					WalkCell(header);
				}
				for (int i = 0; i < groups[g].Count; i++)
				{
					var cell = groups[g][i];
					var item = Add("item", Quote(CellText(cell)) + Images(cell) + Selected(lv, cell), cell);
					item.List = lv;
					item.Group = g;
					item.Index = i;
					WalkCell(cell);
				}
			}
		}

		// A row's menu items, and the buttons, switches, entries and tappable views its cell holds.
		void WalkCell(Cell cell)
		{
			foreach (var a in cell.ContextActions)
			{
				Add("menu", Quote(a.Text), a);
			}
			if (cell is ViewCell vc && vc.View != null)
			{
				foreach (var child in Descendants(vc.View).Where(d => d is Button || d is Switch || d is CheckBox || d is Entry || (d is View v && !(d is Layout) && v.GestureRecognizers.Any(r => r is TapGestureRecognizer))))
				{
					Walk(child);
				}
			}
		}

		static IEnumerable<Element> Descendants(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

		static string CellText(Cell cell)
		{
			switch (cell)
			{
				case TextCell t: return t.Text + (string.IsNullOrEmpty(t.Detail) ? "" : " - " + t.Detail);
				case SwitchCell s: return s.Text + ": " + (s.On ? "on" : "off");
				case EntryCell en: return en.Label + ": " + en.Text;
				case ViewCell v when v.View != null:
					return string.Join(" | ", Descendants(v.View).Where(d => !(d is VisualElement ve) || ve.IsVisible).OfType<Label>().Select(l => l.Text).Where(s => !string.IsNullOrWhiteSpace(s)));
				default: return cell.ToString();
			}
		}

		// A row's visible images by their source (those that answer taps are listed after the row).
		static string Images(Cell cell) => !(cell is ViewCell v) || v.View == null ? "" : string.Concat(Descendants(v.View)
			.OfType<Image>().Where(i => i.IsVisible && i.Source?.IsEmpty == false && !i.GestureRecognizers.Any(r => r is TapGestureRecognizer)).Select(i => " (" + i.Source + ")"));

		static string Quote(string s) => "\"" + s + "\"";
		static string Selected(ListView lv, Cell cell) => lv.SelectedItem != null && lv.SelectedItem == cell.BindingContext ? " (selected)" : "";
		static double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);

		// A drawing view's size and what it drew last: each shape's points (or frame, or text) and colour.
		static string Drawn(NControl.Abstractions.NControlView v) => v.Width.ToString("0") + "x" + v.Height.ToString("0") + (v.Canvas == null ? "" : string.Concat(v.Canvas.Operations.Select(o =>
			" " + o.Kind + " " + (o.Path != null ? string.Join(" ", o.Path.Select(p => p.Point.X.ToString("0") + "," + p.Point.Y.ToString("0"))) : o.Text ?? o.Frame.ToString()) + " " + (o.Pen?.Color ?? o.Brush?.Color))));
		static string Hint(string s) => string.IsNullOrEmpty(s) ? "" : " (" + s + ")";

		Item Add(string kind, string text, object target)
		{
			var item = new Item { Kind = kind, Text = text + ((target as VisualElement)?.IsFocused == true ? " (focused)" : ""), Target = target, Handle = Name(target) };
			items.Add(item);
			return item;
		}

		// The element's name: the field that holds it in the page or view it belongs to, else its AutomationId or a one-word StyleId.
		static string Name(object target)
		{
			if (target is Element e)
			{
				for (Element up = e.Parent; up != null; up = up.Parent)
				{
					for (var type = up.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
					{
						var field = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(f => !f.FieldType.IsValueType && ReferenceEquals(f.GetValue(up), target));
						if (field != null)
						{
							return field.Name.StartsWith("m_") ? field.Name.Substring(2) : field.Name.TrimStart('_');
						}
					}
				}
				if (!string.IsNullOrEmpty(e.AutomationId))
				{
					return e.AutomationId;
				}
				if (!string.IsNullOrEmpty(e.StyleId) && e.StyleId.All(c => char.IsLetterOrDigit(c) || c == '_'))
				{
					return e.StyleId;
				}
			}
			return null;
		}

		// The element a handle names on the current screen: its handle or number, else its text, else an element whose text holds it.
		Item Find(string handle, Func<Item, bool> fits)
		{
			Show();
			var list = items.Where(fits).ToList();
			var found = list.FirstOrDefault(i => string.Equals(i.Handle, handle, StringComparison.OrdinalIgnoreCase))
				?? list.FirstOrDefault(i => string.Equals(i.Text.Trim('"'), handle, StringComparison.OrdinalIgnoreCase))
				?? list.FirstOrDefault(i => i.Text.Contains(handle, StringComparison.OrdinalIgnoreCase));
			if (found == null)
			{
				throw new ArgumentException("nothing to do that with on the screen: " + handle);
			}
			lock (shown)
			{
				shown.Clear();
			}
			return found;
		}

		// Taps a button, a list row, a menu item, or an element that answers taps (or the nearest one around it).
		public void Tap(string handle)
		{
			var item = Find(handle, i => i.Kind != "entry" && i.Kind != "busy");
			if (item.Target is KeyValuePair<int, Notification> posted)
			{
				// the notification goes (it cancels itself when tapped) and its intent starts the app
				NotificationManagerCompat.From(Activity).Cancel(posted.Key);
				posted.Value.ContentIntent.Send();
				Foreground();
				return;
			}
			Run(() =>
			{
				if (Press(item.Target))
				{
					return;
				}
				switch (item.Target)
				{
					case Cell cell when item.List != null:
						item.List.NotifyRowTapped(item.Group, item.Index, cell);
						return;
					case IMenuItemController menu:
						menu.Activate();
						return;
				}
				for (var e = item.Target as Element; e != null; e = e.Parent)
				{
					if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var taps && taps.Count > 0)
					{
						foreach (var t in taps)
						{
							t.SendTapped(v);
						}
						return;
					}
				}
				throw new ArgumentException(handle + " does not answer taps");
			});
		}

		// A button pressed and released (clicked); false for anything else.
		static bool Press(object target)
		{
			switch (target)
			{
				case Button b:
					b.SendPressed();
					b.SendReleased();
					b.SendClicked();
					return true;
				case ImageButton ib:
					ib.SendPressed();
					ib.SendReleased();
					ib.SendClicked();
					return true;
			}
			return false;
		}

		// Types text into an entry, then presses the keyboard's done key.
		public void Type(string handle, string text)
		{
			var item = Find(handle, i => i.Kind == "entry");
			Run(() =>
			{
				switch (item.Target)
				{
					case Entry e: e.Text = text; e.SendCompleted(); break;
					case Editor e: e.Text = text; e.SendCompleted(); break;
					case SearchBar s: s.Text = text; s.OnSearchButtonPressed(); break;
				}
			});
		}

		// Picks an item of a picker, or taps the row of a list whose text holds it.
		public void Pick(string handle, string choice)
		{
			var item = Find(handle, i => i.Kind == "picker" || i.Kind == "list");
			if (item.Target is Picker p)
			{
				Run(() =>
				{
					int index = p.Items.ToList().FindIndex(s => string.Equals(s, choice, StringComparison.OrdinalIgnoreCase));
					index = index >= 0 ? index : p.Items.ToList().FindIndex(s => s.Contains(choice, StringComparison.OrdinalIgnoreCase));
					if (index < 0)
					{
						throw new ArgumentException(handle + " holds no item " + choice);
					}
					// as Android's picker: it has focus while its dialog is open, and loses it when the dialog closes
					p.Focus();
					p.SelectedIndex = index;
					p.Unfocus();
				});
				return;
			}
			var row = Find(choice, i => i.Kind == "item" && i.List == item.Target);
			Run(() => row.List.NotifyRowTapped(row.Group, row.Index, (Cell)row.Target));
		}

		public void Toggle(string handle)
		{
			var item = Find(handle, i => i.Kind == "switch");
			Run(() =>
			{
				if (item.Target is Switch s)
				{
					s.IsToggled = !s.IsToggled;
				}
				else if (item.Target is CheckBox c)
				{
					c.IsChecked = !c.IsChecked;
				}
			});
		}

		// A finger on a drawing view: down at the first point, moving through the others, up at the last (x,y in the view's units).
		public void Drag(string handle, string points)
		{
			var view = (NControl.Abstractions.NControlView)Find(handle, i => i.Kind == "drawing").Target;
			var p = points.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(xy => xy.Split(',')).Select(xy => new NGraphics.Point(Number(xy[0]), Number(xy[1]))).ToList();
			Run(() => view.TouchesBegan(new[] { p[0] }));
			foreach (var q in p.Skip(1))
			{
				Run(() => view.TouchesMoved(new[] { q }));
			}
			Run(() => view.TouchesEnded(new[] { p.Last() }));
		}

		// A hardware key pressed and released, delivered as Android's window does: the centre and enter keys to the focused button
		// (which clicks), other keys and those with no focused button to the activity: up, down, left, right, center (the D-pad), enter, tab, back.
		public bool Key(string name)
		{
			if (!Enum.TryParse("Dpad" + name, true, out Android.Views.Keycode code) && !Enum.TryParse(name, true, out code))
			{
				return false;
			}
			Run(() =>
			{
				var page = TopPage();
				if ((code == Android.Views.Keycode.DpadCenter || code == Android.Views.Keycode.Enter) && page != null
					&& Press(Descendants(page).FirstOrDefault(e => e is VisualElement v && v.IsFocused && (v is Button || v is ImageButton))))
				{
					return;
				}
				Activity.OnKeyDown(code, new Android.Views.KeyEvent());
				Activity.OnKeyUp(code, new Android.Views.KeyEvent());
			});
			return true;
		}

		// Answers the dialog on top: one of its buttons, or the text for a prompt.
		public bool Answer(string button) => Screen.Answer(button);

		public void Back() => Run(() => Activity.OnBackPressed());

		// The person leaves the app (home key), and comes back to it.
		public void Background() => Run(() =>
		{
			if (foreground)
			{
				instrumentation.CallActivityOnPause(Activity);
				instrumentation.CallActivityOnStop(Activity);
				foreground = false;
			}
		});

		public void Foreground() => Run(() =>
		{
			if (!foreground)
			{
				instrumentation.CallActivityOnRestart(Activity);
				instrumentation.CallActivityOnStart(Activity);
				instrumentation.CallActivityOnResume(Activity);
				foreground = true;
			}
		});

		// A link tapped in another app: Android hands the running activity the new intent and brings it back.
		public void Open(string url)
		{
			Background();
			Run(() => instrumentation.CallActivityOnNewIntent(Activity, new Intent(Intent.ActionView, Android.Net.Uri.Parse(url))));
			Foreground();
		}

		// A USB camera is plugged in: the USB monitor tells the app, which asks for its permission.
		public void Attach(string device)
		{
			if (device != "usb-camera")
			{
				throw new ArgumentException("what can be attached: usb-camera");
			}
			Com.Brisaren.Usb.USBMonitor.Attach(new Android.Hardware.Usb.UsbDevice("/dev/bus/usb/001/002", "UVC Camera"));
		}

		// A remote message arrives from the push server (its data given as a JSON object): Firebase hands it to the app's messaging service.
		public void Push(string payload)
		{
			var data = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(payload);
			new MyFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(data));
		}

		// Waits until the screen, or a line shown since the last command, holds the text; returns the screen.
		public string WaitFor(string text, int seconds = 20)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			while (true)
			{
				string screen = Show();
				lock (shown)
				{
					if (screen.Contains(text, StringComparison.OrdinalIgnoreCase) || shown.Any(s => s.Contains(text, StringComparison.OrdinalIgnoreCase)))
					{
						return screen;
					}
				}
				if (DateTime.Now > end)
				{
					throw new TimeoutException("no \"" + text + "\" on the screen:\n" + screen + string.Join("\n", shown));
				}
				Thread.Sleep(100);
			}
		}

		// Prints the screen each time it changes and then stays the same for a quarter of a second, until the activity is gone.
		public void Watch()
		{
			new Thread(() =>
			{
				string printed = null, last = null;
				while (!Activity.IsDestroyed)
				{
					Thread.Sleep(250);
					string now;
					try
					{
						now = Render(false);
					}
					catch (Exception)
					{
						continue;
					}
					if (now == last && now != printed)
					{
						output(Show());
						printed = now;
					}
					last = now;
				}
			}) { IsBackground = true }.Start();
		}

		// The app is closed: the activity pauses, stops and is destroyed.
		public void Dispose()
		{
			Screen.Shown -= OnShown;
			if (!Activity.IsDestroyed)
			{
				Run(() =>
				{
					Background();
					instrumentation.CallActivityOnDestroy(Activity);
				});
			}
		}
	}
}
