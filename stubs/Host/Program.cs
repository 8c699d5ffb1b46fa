// Stand-in for the MAUI platform on a machine with no screen: a console host that creates the
// app's real window and presses its buttons. Each line read is a button's text, pressed on the top
// page (a popup when one is shown, else the window's page); after each line, and after work that
// another thread dispatched, it prints the window's size and the top page's texts.
using vPOSRetailMAUI2025.Stubs;
using static vPOSRetailMAUI2025.Stubs.StubPlatform;

var window = Start(() => Environment.Exit(0));

Page Top() => window.Navigation.ModalStack.LastOrDefault() ?? window.Page!;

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
