/*
 * Code-behind for a follow-up entry page: it sets up two date pickers, runs a customer search list
 * that loads more results page by page, and passes picker and file choices to the view model. All
 * state lives in the view model reached through the page's BindingContext. Typing text restarts
 * paging and loads matching accounts, scrolling to the last row asks for more, and picking a row
 * hides the list and stores the account id.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowupPage : ContentPage
    {
        public FollowupPage()
        {
            InitializeComponent();
            txtDateTransaction.Date = DateTime.Now;
            txtDateTransaction.Format = "yyyy/MM/dd";
            // Both date pickers start at today and accept dates from 30 years before to 30 years
            // after it.
            txtDateTransaction.MinimumDate = DateTime.Now.AddYears(-30);
            txtDateTransaction.MaximumDate = DateTime.Now.AddYears(30);

            txtRemaDate.Date = DateTime.Now;
            txtRemaDate.Format = "yyyy/MM/dd";
            txtRemaDate.MinimumDate = DateTime.Now.AddYears(-30);
            txtRemaDate.MaximumDate = DateTime.Now.AddYears(30);
        }

        private void ListARPAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = e.Item as ArpAccountData;

            var index = FollowupVM.ArpAccountList.IndexOf(item);
            // Holds the index of the last row, so with 20 rows this is 19 and only the row at
            // index 19 triggers a load; an item not in the list gives index -1 and loads nothing.
            var itemsInList = FollowupVM.ArpAccountList.Count - 1;

            if (itemsInList <= index)
            {
                // pageNumber belongs to this page and restarts with each search; the first call
                // loads page 1 and each later call asks for the next page.
                FollowupVM.ArpAccountLoadData(pageNumber++);
            }
        }
        private int pageNumber = 1;
        private void ARPSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ArpAccountData;

            if (item != null)
            {
                CustomerFilterEntry.Text = item.text;
                FollowupVM.ListVisebel = false;
                FollowupVM.ArpAccountId = item.id;
            }
        }
        private void CustomerFilterHandler(object sender, TextChangedEventArgs e)
        {
            // Non-empty text starts a new search from page 1; cleared text hides the list and
            // drops the selection.
            if (CustomerFilterEntry.Text != string.Empty)
            {
                pageNumber = 1;
                FollowupVM.ListVisebel = true;
                FollowupVM.ArpAccountTermLoadData(CustomerFilterEntry.Text);
            }
            else
            {
                FollowupVM.ListVisebel = false;
                ARPList.SelectedItem = null;
            }
        }
        private void SelctedTypeHandler(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            var item = picker.SelectedItem;
            var lookupData = picker.SelectedItem as lookupData;
            // A null or non-lookupData selection leaves the previous FollowupType in place.
            if (lookupData != null)
            {
                FollowupVM.FollowupType = lookupData;
            }
        }
        private FollowupViewModel FollowupVM
        {
            // Yields null when the BindingContext is not a FollowupViewModel.
            get { return this.BindingContext as FollowupViewModel; }
            set { this.BindingContext = value; }
        }
        async void SelectAttachmentBtn(object sender, EventArgs e)
        {
            try
            {
                var file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();

                if (file != null)
                {

                    // The picked file's bytes, name and path are copied onto imageUpLoad, and its
                    // name is shown in txtAttachment.
                    FollowupVM.file = file;
                    FollowupVM.imageUpLoad.DataArray = file.DataArray;
                    FollowupVM.imageUpLoad.FileName = file.FileName;
                    FollowupVM.imageUpLoad.FilePath = file.FilePath;
                    txtAttachment.Text = file.FileName;
                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
