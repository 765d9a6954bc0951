/*
 * Code-behind for a follow-up entry page, bound to a view model named FollowupVM. It sets up two
 * date pickers, loads more account rows as the list scrolls, copies a selected account and a
 * picked attachment into FollowupVM, and opens a skip-reason popup.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using DebtCollectionApp.View;
using Microsoft.Extensions.DependencyInjection;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FllowupExpiryPage : ContentPage
    {
        public FllowupExpiryPage()
        {
            InitializeComponent();
            txtDateTransaction.Date = DateTime.Now;
            txtDateTransaction.Format = "yyyy/MM/dd";
            // Both pickers allow dates from 30 years before to 30 years after the moment the page
            // is built.
            txtDateTransaction.MinimumDate = DateTime.Now.AddYears(-30);
            txtDateTransaction.MaximumDate = DateTime.Now.AddYears(30);
            txtRemaDate.Date = DateTime.Now;
            txtRemaDate.Format = "yyyy/MM/dd";
            txtRemaDate.MinimumDate = DateTime.Now.AddYears(-30);
            txtRemaDate.MaximumDate = DateTime.Now.AddYears(30);
        }

        /// <summary>
        /// The post-increment passes the current value and then advances it, so the first load asks
        /// for page 1 and the next for page 2.
        /// </summary>
        int pageNumber = 1;
        private void ListARPAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = e.Item as ArpAccountData;
            int index = FollowupVM.ArpAccountList.IndexOf(item);
            // This loads the next page when the last row appears; if the item isn't in the list,
            // IndexOf gives -1, which passes only when the list is empty.
            if ((FollowupVM.ArpAccountList.Count - 1) <= index)
            {
                FollowupVM.ArpAccountLoadData(pageNumber++);
            }

        }

        private void ARPSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ArpAccountData;
            // The as-cast yields null when the selection is cleared or isn't an ArpAccountData.
            if (item != null)
            {
                CustomerFilterEntry.Text = item.text;
                FollowupVM.ListVisebel = false;
                FollowupVM.ArpAccountId = item.id;
            }
        }

        private async void SelectAttachmentBtn(object sender, EventArgs e)
        {
            try
            {
                var file = await CrossFilePicker.Current.PickFile();
                // The picker returns null when the user cancels, so the view model keeps its
                // earlier file.
                if (file != null)
                {
                    FollowupVM.file = file;
                    FollowupVM.imageUpLoad.DataArray = file.DataArray;
                    FollowupVM.imageUpLoad.FileName = file.FileName;
                    FollowupVM.imageUpLoad.FilePath = file.FilePath;
                    txtAttachment.Text = file.FileName;

                }
            }
            catch (Exception)
            {

            }
        }

        private async void SkipReasonEventHandler(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new SkipReasonPopup());
        }
    }
}
