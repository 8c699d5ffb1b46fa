/*
 * Wait-message popup driven by WeakReferenceMessenger. Each WaitMessage may set a new countdown
 * length, replaces the text and starts a one-second dispatcher timer. The message handler and the
 * timer tick share _secondsRemaining. The view closes itself when the count reaches zero or when a
 * message with empty text arrives.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System;
using vPOSRetailMAUI2025.Services;

namespace vPOSRetailMAUI2025.XamlView
{
    public partial class vwWaitMessage : ContentView
    {
        /// <summary>
        /// Countdown length used when no message supplies a positive WaitSecond.
        /// </summary>
        private int _secondsRemaining = 5;
        private IDispatcherTimer _timer;
        /// <summary>
        /// 等待訊息
        /// </summary>
        public class WaitMessage : ValueChangedMessage<string>
        {
            /// <summary>
            /// WaitMessage
            /// </summary>
            /// <param name="value"></param>
            public WaitMessage(string value, int WaitSecond) : base(value)
            {
                this.WaitSecond = WaitSecond;
            }
            /// <summary>
            /// 等待秒數
            /// </summary>
            public int WaitSecond { get; set; }

        }
        public vwWaitMessage()
        {
            InitializeComponent();


            //timer
            _timer = Dispatcher.CreateTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += OnTimerTick;
            //接收資訊變化

            WeakReferenceMessenger.Default.Register<WaitMessage>(this, (r, m) =>
            {
                // A WaitSecond of zero or less keeps the current count, so such a message only
                // changes the text.
                if (m.WaitSecond > 0)
                {
                    _secondsRemaining = m.WaitSecond;
                }
                // Null or empty text is the signal to close the popup instead of updating it.
                if (m.Value != null && m.Value != "")
                {
                    labWaitMessage.Text = m.Value;
                    // If the timer is already running, a new message only resets the count and the
                    // ticking carries on from there.
                    if (!(_timer.IsRunning))
                    {
                        _timer.Start(); // 開始倒數
                    }

                }
                else
                {
                    PopupService.HideAsync();
                }
            });

        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Starting from 5, the label shows 4, 3, 2, 1 and then 0, and the popup closes on the
            // fifth tick, about five seconds in.
            _secondsRemaining--;
            TimerLabel.Text = _secondsRemaining.ToString();

            if (_secondsRemaining <= 0)
            {
                // Stopping first prevents later ticks from pushing the count negative and calling
                // HideAsync again.
                _timer.Stop();
                PopupService.HideAsync();
            }
        }


    }
}
