/*
 * Yes/no confirmation popup. Each button closes the popup by passing true for yes or false for no
 * to PopupService.HideAsync.
 */
using Microsoft.Maui.Controls;
using System;
using vPOSRetailMAUI2025.Services;

namespace vPOSRetailMAUI2025.XamlView
{
    public partial class vwConfirm : ContentView
    {
        /// <summary>
        /// Button captions default to 是 and 否 unless the caller supplies others.
        /// </summary>
        public vwConfirm(string title, string message, string YesText = "是", string NoText = "否")
        {
            InitializeComponent();

            TitleLabel.Text = title;
            MessageLabel.Text = message;
            btnNo.Text = NoText;
            btnYes.Text = YesText;
        }
        private async void OnYesClicked(object sender, EventArgs e)
        {
            await PopupService.HideAsync(true);    
        }
        private async void OnNoClicked(object sender, EventArgs e)
        {
            await PopupService.HideAsync(false);

        }
    }
}
