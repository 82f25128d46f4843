// Stand-in for the Android host: Xamarin.Forms' Android platform (Forms.Init and its platform services, the activity that loads the application,
// renderers for the views that register one) and the Screen, where alerts, action sheets, prompts, dialogs and toasts wait for the person.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = global::Android.Views.View;
using AContext = global::Android.Content.Context;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public class ViewInitializedEventArgs : EventArgs
	{
		public VisualElement View { get; internal set; }
		public AView NativeView { get; internal set; }
	}

	public static class Forms
	{
		public static AContext Context { get; private set; }
		public static bool IsInitialized { get; private set; }
		public static event EventHandler<ViewInitializedEventArgs> ViewInitialized;

		// Gives Xamarin.Forms what the Android platform gives it: its services, the device, the resources and the property store, and the registered renderers.
		public static void Init(AContext activity, global::Android.OS.Bundle bundle)
		{
			Context = activity;
			if (IsInitialized)
				return;
			IsInitialized = true;
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
			DependencyService.Register<IDeserializer, Deserializer>();
			Ticker.SetDefault(new LooperTicker());
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		internal static void SendViewInitialized(VisualElement element, AView nativeView)
			=> ViewInitialized?.Invoke(element, new ViewInitializedEventArgs { View = element, NativeView = nativeView });
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public sealed class ScreenDialog
	{
		internal ScreenDialog(string kind, string title, string message, IReadOnlyList<string> buttons, Action<string> done)
		{
			Kind = kind;
			Title = title;
			Message = message;
			Buttons = buttons;
			Done = done;
		}

		public string Kind { get; }
		public string Title { get; }
		public string Message { get; }
		public IReadOnlyList<string> Buttons { get; }
		internal Action<string> Done { get; }

		public override string ToString() => Kind + ": " + string.Join(" - ", new[] { Title, Message }.Where(s => !string.IsNullOrEmpty(s))) + " [" + string.Join(" | ", Buttons) + "]";
	}

	// What the person sees besides the page: the dialogs waiting for an answer (the top one last), and a line for everything shown.
	public static class Screen
	{
		static readonly List<ScreenDialog> dialogs = new List<ScreenDialog>();

		public static event Action<string> Shown;

		public static ScreenDialog Dialog { get { lock (dialogs) return dialogs.LastOrDefault(); } }
		public static IReadOnlyList<ScreenDialog> Dialogs { get { lock (dialogs) return dialogs.ToArray(); } }

		// Answers the top dialog: with one of its buttons, or for a prompt or a scanner with the text typed. Its answer runs on the main thread.
		public static bool Answer(string answer)
		{
			ScreenDialog d;
			lock (dialogs)
			{
				d = dialogs.LastOrDefault();
				if (d == null)
					return false;
				string button = d.Buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase));
				if (button == null && d.Kind != "prompt" && d.Kind != "scanner")
					return false;
				answer = button ?? answer;
				dialogs.Remove(d);
			}
			new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() => d.Done(answer));
			return true;
		}

		internal static ScreenDialog Ask(string kind, string title, string message, IReadOnlyList<string> buttons, Action<string> done)
		{
			var d = new ScreenDialog(kind, title, message, buttons, done);
			lock (dialogs)
				dialogs.Add(d);
			Print(d.ToString());
			return d;
		}

		// Takes a dialog away unanswered (its owner closed it): its answer is null.
		internal static void Dismiss(ScreenDialog d)
		{
			bool removed;
			lock (dialogs)
				removed = dialogs.Remove(d);
			if (removed)
				new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() => d.Done(null));
		}

		internal static void Toast(string text) => Print("toast: " + text);

		internal static void Print(string line)
		{
			var shown = Shown;
			if (shown != null)
				shown(line);
			else
				Console.WriteLine("[" + line + "]");
		}
	}

	public interface IVisualElementRenderer : IDisposable
	{
		AView View { get; }
		void SetElement(VisualElement element);
		SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(AContext context) : base(context) { }

		public TElement Element { get; private set; }
		public AView View => this;
		public global::Android.Views.ViewGroup ViewGroup => this;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null)
				old.PropertyChanged -= OnElementPropertyChanged;
			Element = (TElement)element;
			if (Element != null)
				Element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

		public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
		{
			Measure(widthConstraint, heightConstraint);
			return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (int i = 0; i < ChildCount; i++)
				GetChildAt(i).Layout(0, 0, r - l, b - t);
		}

		protected override void Dispose(bool disposing)
		{
			if (Element != null)
				Element.PropertyChanged -= OnElementPropertyChanged;
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer() : base(Forms.Context) { }
		protected ViewRenderer(AContext context) : base(context) { }

		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null)
				RemoveView(Control);
			Control = control;
			if (control != null)
				AddView(control);
		}

		public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
		{
			if (Control == null)
				return base.GetDesiredSize(widthConstraint, heightConstraint);
			Control.Measure(widthConstraint, heightConstraint);
			return new SizeRequest(new Size(Control.MeasuredWidth, Control.MeasuredHeight));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Control != null)
			{
				RemoveView(Control);
				Control.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	// Keeps the loaded application's elements on the platform: pages get their alerts, elements with a registered renderer get one,
	// attached under the nearest renderer above them (or the window) and laid out where Forms lays out the element. As Android's platform
	// does, the page shown gets Appearing (the main page once the activity first resumes) and the page hidden by a push, pop or modal
	// change Disappearing; an element asked to take focus takes it from the one that had it.
	public class Platform : IDisposable
	{
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
		readonly global::Android.App.Activity activity;
		readonly Application application;
		Page shown;
		VisualElement focused;

		public static IVisualElementRenderer GetRenderer(VisualElement bindable) => bindable != null && renderers.TryGetValue(bindable, out var r) ? r : null;

		internal Platform(global::Android.App.Activity activity, Application application)
		{
			this.activity = activity;
			this.application = application;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
				Screen.Ask("alert", a.Title, a.Message, new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(), b => a.SetResult(b != null && b == a.Accept)));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
				Screen.Ask("sheet", a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(), b => a.SetResult(b)));
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
				Screen.Ask("prompt", a.Title, a.Message + (string.IsNullOrEmpty(a.InitialValue) ? "" : " (" + a.InitialValue + ")"), new[] { a.Accept, a.Cancel }, b =>
					a.SetResult(b == null || b == a.Cancel ? null : b == a.Accept ? a.InitialValue ?? "" : b)));
			application.PropertyChanged += OnApplicationPropertyChanged;
			application.DescendantAdded += OnDescendantAdded;
			application.DescendantRemoved += OnDescendantRemoved;
			application.ModalPushed += OnModalPushed;
			application.ModalPopped += OnModalPopped;
			Attach(application.MainPage);
		}

		public void Dispose()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
			application.PropertyChanged -= OnApplicationPropertyChanged;
			application.DescendantAdded -= OnDescendantAdded;
			application.DescendantRemoved -= OnDescendantRemoved;
			application.ModalPushed -= OnModalPushed;
			application.ModalPopped -= OnModalPopped;
			Detach(application.MainPage);
		}

		void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Application.MainPage))
			{
				Attach(application.MainPage);
				if (shown != null)
					Appear();
			}
		}

		// The main page is shown (at the first resume, or when it is replaced); the one it replaces disappears.
		internal void Appear()
		{
			if (shown == application.MainPage)
				return;
			shown?.SendDisappearing();
			shown = application.MainPage;
			shown?.SendAppearing();
		}

		Page Top => application.NavigationProxy.ModalStack.LastOrDefault() ?? application.MainPage;

		void OnDescendantAdded(object sender, ElementEventArgs e) => Attach(e.Element);
		void OnDescendantRemoved(object sender, ElementEventArgs e) => Detach(e.Element);

		void OnModalPushed(object sender, ModalPushedEventArgs e)
		{
			Attach(e.Modal);
			var stack = application.NavigationProxy.ModalStack;
			(stack.Count > 1 ? stack[stack.Count - 2] : application.MainPage)?.SendDisappearing();
			e.Modal.SendAppearing();
		}

		void OnModalPopped(object sender, ModalPoppedEventArgs e)
		{
			Detach(e.Modal);
			e.Modal.SendDisappearing();
			Top?.SendAppearing();
		}

		// A push or pop in a navigation page that is shown: the page covered or popped disappears, the new current page appears.
		void OnPushed(object sender, NavigationEventArgs e)
		{
			var stack = ((NavigationPage)sender).Navigation.NavigationStack;
			if (shown != null && stack.Count > 1)
			{
				stack[stack.Count - 2].SendDisappearing();
				e.Page.SendAppearing();
			}
		}

		void OnPopped(object sender, NavigationEventArgs e)
		{
			e.Page.SendDisappearing();
			if (shown != null)
				((NavigationPage)sender).CurrentPage?.SendAppearing();
		}

		void OnPoppedToRoot(object sender, NavigationEventArgs e)
		{
			foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
				page.SendDisappearing();
			if (shown != null)
				e.Page.SendAppearing();
		}

		// As Android's renderer does when asked for focus: the native view takes it, and the element that had it loses it.
		void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
		{
			if (e.Focus && focused != sender && focused != null)
				((IVisualElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
			focused = e.Focus ? (VisualElement)sender : focused == sender ? null : focused;
			((IVisualElementController)sender).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
			e.Result = true;
		}

		void Attach(Element root)
		{
			if (root == null)
				return;
			foreach (var e in new[] { root }.Concat(((IElementController)root).Descendants()).OfType<VisualElement>().ToList())
			{
				e.IsPlatformEnabled = true;
				e.FocusChangeRequested -= OnFocusChangeRequested;
				e.FocusChangeRequested += OnFocusChangeRequested;
				if (e is NavigationPage n)
				{
					n.Pushed -= OnPushed;
					n.Pushed += OnPushed;
					n.Popped -= OnPopped;
					n.Popped += OnPopped;
					n.PoppedToRoot -= OnPoppedToRoot;
					n.PoppedToRoot += OnPoppedToRoot;
				}
				if (GetRenderer(e) == null && Registrar.Registered.GetHandlerTypeForObject(e) is Type t && typeof(IVisualElementRenderer).IsAssignableFrom(t))
					CreateRenderer(e, t);
			}
			var page = root as Page;
			if (page != null && (page.Parent == application || root == application.MainPage))
			{
				var m = new global::Android.Util.DisplayMetrics();
				new global::Android.Views.Display().GetMetrics(m);
				page.Layout(new Rectangle(0, 0, m.WidthPixels / m.Density, m.HeightPixels / m.Density));
			}
		}

		void CreateRenderer(VisualElement e, Type type)
		{
			var r = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(AContext) }) != null ? Activator.CreateInstance(type, activity) : Activator.CreateInstance(type, true));
			renderers.AddOrUpdate(e, r);
			r.SetElement(e);
			Element up = e.Parent;
			while (up is VisualElement ve && GetRenderer(ve) == null)
				up = up.Parent;
			(GetRenderer(up as VisualElement)?.View as global::Android.Views.ViewGroup ?? (global::Android.Views.ViewGroup)activity.Window.DecorView).AddView(r.View);
			e.SizeChanged += (s, a) => LayoutRenderer(e);
			LayoutRenderer(e);
			Forms.SendViewInitialized(e, r.View);
		}

		// Places the renderer's view where Forms laid the element out, in pixels, relative to the renderer it sits in.
		static void LayoutRenderer(VisualElement e)
		{
			var r = GetRenderer(e);
			if (r == null || e.Width <= 0 || e.Height <= 0)
				return;
			double x = e.X, y = e.Y, density = global::Android.Views.Display.DensityDpi / 160.0;
			for (var p = e.Parent as VisualElement; p != null && GetRenderer(p) == null; p = p.Parent as VisualElement)
			{
				x += p.X;
				y += p.Y;
			}
			int w = (int)(e.Width * density), h = (int)(e.Height * density), l = (int)(x * density), t = (int)(y * density);
			r.View.Measure(AView.MeasureSpec.MakeMeasureSpec(w, global::Android.Views.MeasureSpecMode.Exactly), AView.MeasureSpec.MakeMeasureSpec(h, global::Android.Views.MeasureSpecMode.Exactly));
			r.View.Layout(l, t, l + w, t + h);
		}

		void Detach(Element root)
		{
			if (root == null)
				return;
			foreach (var e in ((IElementController)root).Descendants().Reverse().Concat(new[] { root }).OfType<VisualElement>())
				if (renderers.TryGetValue(e, out var r))
				{
					renderers.Remove(e);
					(r.View.Parent)?.RemoveView(r.View);
					r.Dispose();
				}
		}

		internal bool SendBackButtonPressed()
		{
			var modal = application.NavigationProxy.ModalStack.LastOrDefault();
			if (modal != null)
			{
				if (!modal.SendBackButtonPressed())
					modal.Navigation.PopModalAsync();
				return true;
			}
			return application.MainPage?.SendBackButtonPressed() ?? false;
		}
	}

	// The activity that hosts a Forms application. As Forms does on Android, the application starts on the first OnStart,
	// sleeps on OnStop after OnPause, and resumes on OnStart after OnRestart.
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		enum State { None, Create, Start, Resume, Pause, Stop, Restart, Destroy }
		State previous, current;
		Application application;
		Platform platform;

		protected internal override void OnCreate(global::Android.OS.Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Changed(State.Create); }
		protected internal override void OnStart() { base.OnStart(); Changed(State.Start); }
		protected internal override void OnRestart() { base.OnRestart(); Changed(State.Restart); }
		protected internal override void OnResume() { base.OnResume(); Changed(State.Resume); }
		protected internal override void OnPause() { base.OnPause(); Changed(State.Pause); }
		protected internal override void OnStop() { base.OnStop(); Changed(State.Stop); }

		protected internal override void OnDestroy()
		{
			platform?.Dispose();
			platform = null;
			base.OnDestroy();
			Changed(State.Destroy);
		}

		void Changed(State next)
		{
			previous = current;
			current = next;
			if (application == null)
				return;
			if (current == State.Resume)
				platform?.Appear();
			if (previous == State.Create && current == State.Start)
				application.SendStart();
			else if (previous == State.Restart && current == State.Start)
				application.SendResume();
			else if (previous == State.Pause && current == State.Stop)
				application.SendSleep();
		}

		protected void LoadApplication(Application application)
		{
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Xamarin.Forms.Application.SetCurrentApplication(application);
			platform?.Dispose();
			platform = new Platform(this, application);
		}

		public override void OnBackPressed()
		{
			if (platform == null || !platform.SendBackButtonPressed())
				base.OnBackPressed();
		}
	}

	internal sealed class AndroidDeviceInfo : DeviceInfo
	{
		static double Density => global::Android.Views.Display.DensityDpi / 160.0;
		public override Size PixelScreenSize => new Size(global::Android.Views.Display.WidthPixels, global::Android.Views.Display.HeightPixels);
		public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / Density, PixelScreenSize.Height / Density);
		public override double ScalingFactor => Density;
	}

	internal sealed class ResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	// Application.Properties kept in a file of the app's data folder.
	internal sealed class Deserializer : IDeserializer
	{
		static string File => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, "PropertyStore.forms");

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> result = null;
			try
			{
				if (System.IO.File.Exists(File))
					using (var s = System.IO.File.OpenRead(File))
						result = (IDictionary<string, object>)new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(s);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Could not deserialize properties: " + e.Message);
			}
			return Task.FromResult(result);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			lock (this)
				using (var s = System.IO.File.Create(File))
					new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(s, new Dictionary<string, object>(properties));
			return Task.CompletedTask;
		}
	}

	// Forms' animation clock: ticks every 16 ms on the main thread while an animation runs.
	internal sealed class LooperTicker : Ticker
	{
		bool enabled;

		protected override void EnableTimer()
		{
			if (enabled)
				return;
			enabled = true;
			Device.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (enabled) SendSignals(); return enabled; });
		}

		protected override void DisableTimer() => enabled = false;
	}

	internal sealed class AndroidPlatformServices : IPlatformServices
	{
		static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();

		public bool IsInvokeRequired => !global::Android.OS.Looper.MainLooper.IsCurrentThread;
		public string RuntimePlatform => Device.Android;
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(action);
		public Ticker CreateTicker() => new LooperTicker();

		public Assembly[] GetAssemblies()
		{
			var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
			foreach (var name in loaded.ToList().SelectMany(a => a.GetReferencedAssemblies()).Where(n => loaded.All(a => a.GetName().Name != n.Name)).ToList())
				try { loaded.Add(Assembly.Load(name)); } catch (Exception) { }
			return loaded.Distinct().ToArray();
		}

		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		public Color GetNamedColor(string name) => Color.Default;

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
			NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24, _ => 14,
		};

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
		public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore();
		public void OpenUriAction(Uri uri) => Screen.Print("browser opens " + uri);
		public void QuitApplication() => global::Android.App.Activity.Running.LastOrDefault()?.Finish();

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			var h = new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper);
			void Tick() { if (callback()) h.PostDelayed(Tick, (long)interval.TotalMilliseconds); }
			h.PostDelayed(Tick, (long)interval.TotalMilliseconds);
		}

		// A view with a renderer measures its native view; one with text measures the text in its font; others ask for their requested size.
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			double density = global::Android.Views.Display.DensityDpi / 160.0;
			if (Platform.GetRenderer(view) is IVisualElementRenderer r)
			{
				int Spec(double c) => double.IsInfinity(c) ? 0 : AView.MeasureSpec.MakeMeasureSpec((int)(c * density), global::Android.Views.MeasureSpecMode.AtMost);
				var s = r.GetDesiredSize(Spec(widthConstraint), Spec(heightConstraint));
				return new SizeRequest(new Size(s.Request.Width / density, s.Request.Height / density));
			}
			string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
			double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? (view as Editor)?.FontSize ?? 0;
			if (fontSize > 0)
			{
				using (var font = new SkiaSharp.SKFont(SkiaSharp.SKTypeface.Default, (float)fontSize))
				{
					double w = font.MeasureText(text ?? ""), lines = 1;
					if (!double.IsInfinity(widthConstraint) && w > widthConstraint && widthConstraint > 0)
					{
						lines = Math.Ceiling(w / widthConstraint);
						w = widthConstraint;
					}
					double pad = view is Button ? 16 : view is InputView ? 8 : 0;
					return new SizeRequest(new Size(w + 2 * pad, font.Spacing * lines + pad * 1.5), new Size(Math.Min(w, 40), font.Spacing));
				}
			}
			return new SizeRequest(new Size(view.WidthRequest > 0 ? view.WidthRequest : 40, view.HeightRequest > 0 ? view.HeightRequest : 40));
		}

		sealed class IsolatedStore : IIsolatedStorageFile
		{
			static string Root => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, ".isolated");
			static string Full(string path) => Path.Combine(Root, path);
			public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(System.IO.File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
				return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
			}
		}
	}
}

namespace Xamarin.Essentials
{
	// The Android part of Xamarin.Essentials.
	public static class Platform
	{
		public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
	}

	public static class MainThread
	{
		public static bool IsMainThread => global::Android.OS.Looper.MainLooper.IsCurrentThread;

		public static void BeginInvokeOnMainThread(Action action)
		{
			if (IsMainThread)
				action();
			else
				new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(action);
		}
	}
}
