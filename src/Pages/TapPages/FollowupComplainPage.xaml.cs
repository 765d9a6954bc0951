/*
 * Code-behind for a follow-up complaint form page. It sets up two date pickers, loads further
 * pages of accounts as the user scrolls to the end of the list, and copies the chosen account and
 * a picked file into the page's FollowupVM object. It can also show a skip-reason popup.
 */
using Rg.Plugins.Popup.Extensions;
using DebtCollectionApp.Models;
using DebtCollectionApp.ViewModel;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DebtCollectionApp.View;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowupComplainPage : ContentPage
    {   
        public FollowupComplainPage ()
        {
            InitializeComponent ();
            // Both pickers start at today, show year/month/day, and accept dates from 30 years
            // before to 30 years after the moment the page was built.
            txtDateTransaction.Date = DateTime.Now;
            txtDateTransaction.Format = "yyyy/MM/dd";
            txtDateTransaction.MinimumDate = DateTime.Now.AddYears(-30);
            txtDateTransaction.MaximumDate = DateTime.Now.AddYears(30);


            txtRemaDate.Date = DateTime.Now;
            txtRemaDate.Format = "yyyy/MM/dd";
            txtRemaDate.MinimumDate = DateTime.Now.AddYears(-30);
            txtRemaDate.MaximumDate = DateTime.Now.AddYears(30);
        }

        /// <summary>
        /// One counter per page instance. The first request asks for page 1.
        /// </summary>
        private int pageNumber = 1;

        private void ListARPAppearing(object sender, ItemVisibilityEventArgs e)
        {
            ArpAccountData ItemIndex = e.Item as ArpAccountData;
            int Index = FollowupVM.ArpAccountList.IndexOf(ItemIndex);
            // A load fires only when the item coming into view is the last one. For example, with
            // 20 items, index 19 satisfies 19 <= 19, while an item not found (-1) never does.
            if (FollowupVM.ArpAccountList.Count - 1 <= Index)
            {
                // The post-increment passes the current value and then advances it, so successive
                // loads ask for pages 1, 2, 3, and so on.
                FollowupVM.ArpAccountLoadData(pageNumber++);
            }
        }

        private void ARPSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ArpAccountData item = e.SelectedItem as ArpAccountData;
            // A null selection, such as when the selection is cleared, changes nothing.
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
                if (file != null)
                {
                    // The view model keeps the picked file and gets its bytes, name and path in
                    // imageUpLoad, while the entry shows the name.
                    FollowupVM.file = file;
                    FollowupVM.imageUpLoad.DataArray = file.DataArray;
                    FollowupVM.imageUpLoad.FileName = file.FileName;
                    FollowupVM.imageUpLoad.FilePath = file.FilePath;
                    this.txtAttachment.Text = file.FileName;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private async void SkipReasonEventHandler(object sender, EventArgs e)
        {
            // Opens a new SkipReasonPopup each time, as a popup above this page.
            await Navigation.PushPopupAsync(new SkipReasonPopup());
        }
    }
}
