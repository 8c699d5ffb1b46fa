// Stand-in for the MAUI platform (no MAUI workload, no screen here): its part of a start, its UI
// thread and the application's handler. One lock stands for the UI thread: what is dispatched, and each
// timer tick, runs while holding it. Shared by the console host and the tests.
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;

namespace vPOSRetailMAUI2025.Stubs
{
    public static class StubPlatform
    {
        /// <summary>The platform's part of a start: the dispatcher, the app from MauiProgram with its handler, and its window.</summary>
        public static Window Start(Action terminate)
        {
            DispatcherProvider.SetCurrent(new StubDispatcher());
            var mauiApp = MauiProgram.CreateMauiApp();
            var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            app.Handler = new StubApplicationHandler(terminate);
            return (Window)((IApplication)app).CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
        }

        /// <summary>An element and all that it shows.</summary>
        public static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Tree));
    }

    public class StubDispatcher : IDispatcher, IDispatcherProvider
    {
        public static readonly object Gate = new();

        /// <summary>Called after work that came from another thread, as a screen would redraw.</summary>
        public static Action? Dispatched;

        public bool IsDispatchRequired => !Monitor.IsEntered(Gate);

        public bool Dispatch(Action action)
        {
            bool fromOtherThread = IsDispatchRequired;
            lock (Gate)
            {
                action();
                if (fromOtherThread)
                    Dispatched?.Invoke();
            }
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new StubDispatcherTimer(this);

        public IDispatcher? GetForCurrentThread() => this;
    }

    public class StubDispatcherTimer : IDispatcherTimer
    {
        private readonly IDispatcher _dispatcher;
        private Timer? _timer;

        public StubDispatcherTimer(IDispatcher dispatcher) => _dispatcher = dispatcher;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => _dispatcher.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRunning)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The application's platform handler: only its "Terminate" command, which Application.Quit sends.</summary>
    public class StubApplicationHandler : IElementHandler
    {
        private readonly Action _terminate;

        public StubApplicationHandler(Action terminate) => _terminate = terminate;

        public object? PlatformView => null;
        public IElement? VirtualView { get; private set; }
        public IMauiContext? MauiContext { get; private set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void DisconnectHandler() => VirtualView = null;

        public void Invoke(string command, object? args = null)
        {
            if (command == "Terminate")
                _terminate();
        }
    }
}
