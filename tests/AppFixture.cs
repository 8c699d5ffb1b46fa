using System.Diagnostics;
using System.Text;
using vPOSRetailMAUI2025;
using vPOSRetailMAUI2025.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace vPOSRetail.Tests
{
    /// <summary>
    /// The app as the platform starts it, with the printer pty and the bridge folder in the tests'
    /// working folder; the tests share that folder and run one at a time.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public readonly Window Window;
        public bool Terminated;
        private readonly Process _printer;

        public AppFixture()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var stubs = Path.GetFullPath("../../../../stubs");
            Process.Start(Path.Combine(stubs, "ctbc.sh"))!.WaitForExit();
            File.Delete("COM1");
            _printer = Process.Start(Path.Combine(stubs, "printer.sh"))!;
            WaitFor(() => File.Exists("COM1"));

            Window = StubPlatform.Start(() => Terminated = true);
        }

        public MainPage Page => (MainPage)Window.Page!;

        public static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>Presses the button with this text, as the platform does on a click.</summary>
        public static void Press(Element root, string text)
        {
            lock (StubDispatcher.Gate)
                StubPlatform.Tree(root).OfType<Button>().Single(b => b.Text == text).SendClicked();
        }

        public void Dispose() => _printer.Kill(true);
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
