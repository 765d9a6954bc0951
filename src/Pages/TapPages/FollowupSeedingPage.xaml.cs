/*
 * Code-behind for a follow-up entry form: the constructor sets up two date pickers, and the
 * handlers pass user actions to the FollowupVM view model. Scrolling the account list to its last
 * item asks the view model for the next page. Selecting an account copies its text and id into the
 * form and hides the list. Picking a file stores its bytes, name and path on the view model. A
 * button opens a skip-reason popup.
 */
using DebtCollectionApp.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using DebtCollectionApp.View;
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowupSeedingPage : ContentPage
    {
        
        public FollowupSeedingPage()
        {
            InitializeComponent();
            
             // Both pickers start at today and accept dates from 30 years before to 30 years after
             // the moment the page is built.
             txtDateTransaction.Date = (DateTime.Now);
            txtDateTransaction.Format = "yyyy/MM/dd";
            txtDateTransaction.MinimumDate = DateTime.Now.AddYears(-30);
            txtDateTransaction.MaximumDate = DateTime.Now.AddYears(30);
            
            txtRemaDate.Date = (DateTime.Now);
            txtRemaDate.Format = "yyyy/MM/dd";
            txtRemaDate.MinimumDate = DateTime.Now.AddYears(-30);
            txtRemaDate.MaximumDate = DateTime.Now.AddYears(30);

        }
       /// <summary>
       /// One counter per page instance. The post-increment passes the current value and then advances it, so
       /// the first load requests page 1, the next page 2, and so on.
       /// </summary>
       int pageNumber = 1;
        private void ListARPAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var data = e.Item as ArpAccountData;
            var indexData = FollowupVM.ArpAccountList.IndexOf(data);
            // Loads more only when the appearing item is the last one: with 20 items, index 19
            // gives 19 <= 19. An item missing from the list gives -1, which passes only when the
            // list is empty.
            if (FollowupVM.ArpAccountList.Count - 1 <= indexData)
            {
                FollowupVM.ArpAccountLoadData(pageNumber++);
            }
        }
        private void ARPSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ArpAccountData;
            // A cleared selection, or an item that is not ArpAccountData, leaves the form
            // unchanged.
            if (item != null)
            {
                CustomerFilterEntry.Text = item.text;
                FollowupVM.ListVisebel = false;
                FollowupVM.ArpAccountId = item.id;
            }
        }

        async void SelectAttachmentBtn(object sender, EventArgs e)
        {
            try
            {
                FileData fileData = await CrossFilePicker.Current.PickFile();
                // A null result leaves the previous attachment in place.
                if (fileData != null)
                {
                    FollowupVM.file = fileData;
                    FollowupVM.imageUpLoad.DataArray = fileData.DataArray;
                    FollowupVM.imageUpLoad.FileName = fileData.FileName;
                    FollowupVM.imageUpLoad.FilePath = fileData.FilePath;
                    txtAttachment.Text = fileData.FileName;
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        async void SkipReasonEventHandler(object sender, EventArgs e)
        {
            // The popup is pushed without waiting for any reason it collects.
            await Navigation.PushPopupAsync(new SkipReasonPopup());
        }
    }
}
