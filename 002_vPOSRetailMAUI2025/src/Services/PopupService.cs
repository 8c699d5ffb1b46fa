/*
 * Shows a view wrapped in a modal page on the first window and returns a task that HideAsync
 * completes after popping that page.
 */
namespace vPOSRetailMAUI2025.Services
{
    /// <summary>
    /// 彈出視窗: 以強制回應頁顯示在主視窗之上, 關閉時交回結果
    /// </summary>
    public static class PopupService
    {
        private static TaskCompletionSource<object?>? _result;

        public static Task<object?> ShowAsync(View view)
        {
            _result = new TaskCompletionSource<object?>();
            Application.Current!.Windows[0].Navigation.PushModalAsync(new ContentPage { Content = view });
            return _result.Task;
        }

        public static async Task HideAsync(object? result = null)
        {
            // The source is taken and cleared before the pop is awaited, so a second HideAsync
            // returns at once. The result is set only after the page is gone.
            var shown = _result;
            if (shown == null)
                return;
            _result = null;
            await Application.Current!.Windows[0].Navigation.PopModalAsync();
            shown.TrySetResult(result);
        }
    }
}
