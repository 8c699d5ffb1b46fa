/*
 * Carries the text whose emptiness App uses to pick the window size.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace vPOSRetailMAUI2025.ViewPage
{
    /// <summary>
    /// 主視窗大小訊息: 空字串變小, 其他文字變大
    /// </summary>
    public class TextMessage : ValueChangedMessage<string>
    {
        public TextMessage(string value) : base(value)
        {
        }
    }
}
