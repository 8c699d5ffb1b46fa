// Stand-in for the MAUI platform on a machine with no screen: a console host that creates the
// app's real window and presses its buttons. Each line read is a button's text, pressed on the top
// page (a popup when one is shown, else the window's page); after each line, and after work that
// another thread dispatched, it prints the window's size and the top page's texts.
using Microsoft.Maui.Dispatching;
using vPOSRetailMAUI2025;
using vPOSRetailMAUI2025.Stubs;

DispatcherProvider.SetCurrent(new StubDispatcher());
var mauiApp = MauiProgram.CreateMauiApp();
var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
app.Handler = new StubApplicationHandler(() => Environment.Exit(0));
var window = (Window)((IApplication)app).CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));

Page Top() => window.Navigation.ModalStack.LastOrDefault() ?? window.Page!;

IEnumerable<Element> Tree(Element element) =>
    new[] { element }.Concat(((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Tree));

void Show()
{
    var views = Tree(Top()).ToList();
    Console.WriteLine($"[window {window.Width}x{window.Height}]");
    Console.WriteLine("labels: " + string.Join(" | ", views.OfType<Label>().Select(l => l.Text)));
    Console.WriteLine("entries: " + string.Join(" | ", views.OfType<Entry>().Select(e => e.Text)));
    Console.WriteLine("buttons: " + string.Join(" | ", views.OfType<Button>().Select(b => b.Text)));
}

StubDispatcher.Dispatched = Show;
lock (StubDispatcher.Gate)
    Show();
string? line;
while ((line = Console.ReadLine()) != null)
{
    lock (StubDispatcher.Gate)
    {
        try
        {
            Tree(Top()).OfType<Button>().FirstOrDefault(b => b.Text == line.Trim())?.SendClicked();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"! {ex.GetType().Name}: {ex.Message}");
        }
        Show();
    }
}
