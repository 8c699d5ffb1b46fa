/*
 * Builds the single main window at 1024x600 and resizes it whenever any TextMessage is sent
 * through the default messenger, so any code can grow or shrink the window without holding a
 * reference to it.
 */
using CommunityToolkit.Mvvm.Messaging;
using vPOSRetailMAUI2025.ViewPage;

namespace vPOSRetailMAUI2025
{
    public class App : Application
    {
        private const double SmallWidth = 1024, SmallHeight = 600;
        private const double BigWidth = 1280, BigHeight = 800;

        protected override Window CreateWindow(IActivationState? activationState)
        {
            // The window is the weakly held recipient, so no explicit unregistration is needed.
            var window = new Window(new MainPage()) { Width = SmallWidth, Height = SmallHeight };
            // 主視窗: 空字串變小, 其他文字變大
            WeakReferenceMessenger.Default.Register<TextMessage>(window, (r, m) =>
            {
                window.Width = m.Value == "" ? SmallWidth : BigWidth;
                window.Height = m.Value == "" ? SmallHeight : BigHeight;
            });
            return window;
        }
    }
}
