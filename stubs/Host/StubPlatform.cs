// Stand-in for the MAUI platform's UI thread and application handler, which this machine lacks
// (no MAUI workload, no screen). One lock stands for the UI thread: what is dispatched, and each
// timer tick, runs while holding it. Shared by the console host and the tests.
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;

namespace vPOSRetailMAUI2025.Stubs
{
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
