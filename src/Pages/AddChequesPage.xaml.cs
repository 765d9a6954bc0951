/*
 * Collects one cheque's details in a modal form and hands them back through MessagingCenter. The
 * constructor waits for a "Reseved" message that pre-fills the number and amount, the bank picker
 * copies the chosen bank into a field, and the attachment button stores a picked file on the view
 * model used as BindingContext. The save handler validates the form, builds chequesModel, sends it
 * as "Reseved Data" and closes the modal. Resevdmodel is static, so every instance of the page
 * shares it.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Pages.TapPages;
using DebtCollectionApp.Services;
using DebtCollectionApp.ViewModel;
using Plugin.FilePicker;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddChequesPage : ContentPage
    {
        public static String resa;
        public static OnlineCollectionChequesModel Resevdmodel = new OnlineCollectionChequesModel();
        /// <summary>
        /// Holds a copy of the picked bank's Id and Name. The save handler reads it both for
        /// validation and to set DrawerBank and BankData.
        /// </summary>
        BankData selctedBank = new BankData();
        public ObservableCollection<OnlineCollectionChequesModel> addChequesList = new ObservableCollection<OnlineCollectionChequesModel>();
        public OnlineCollectionChequesModel chequesModel = new OnlineCollectionChequesModel();
        public AddChequesPage()
        {
            InitializeComponent();

            // CollectionPage creates this page before sending the cheque to edit, so the form is
            // filled here, when the message arrives.
            MessagingCenter.Subscribe<CollectionPage, OnlineCollectionChequesModel>(this, "Reseved", (senderfrom, value) =>
            {
                // Only an empty cheque number skips the pre-fill. Both branches unsubscribe, so
                // only the first message after construction is handled.
                if (value.ChequeNo != string.Empty)
                {
                    resa = value.ChequeNo;
                    Resevdmodel = value;
                    NoEntry.Text = Resevdmodel.ChequeNo;
                    AmountEntry.Text = Resevdmodel.ChequeAmount.ToString();
                    MessagingCenter.Unsubscribe<CollectionPage, OnlineCollectionChequesModel>(this, "Reseved");
                }
                else
                {
                    MessagingCenter.Unsubscribe<CollectionPage, OnlineCollectionChequesModel>(this, "Reseved");
                }
            });
        }

        void SelctedBankHandler(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            var selected = picker.SelectedItem;
            // The cast gives null when nothing is selected or the item is not a BankData, and the
            // previous bank then stays in selctedBank.
            var t = picker.SelectedItem as BankData;
            if (t != null)
            {
                selctedBank.Id = t.Id;
                selctedBank.Name = t.Name;
            }
        }
        /// <summary>
        /// Returns null whenever BindingContext is not an AddChequesViewModel.
        /// </summary>
        private AddChequesViewModel ChequesVM
        {
            get { return BindingContext as AddChequesViewModel; }
            set { BindingContext = value; }
        }
        async void SelectAttachmentBtn(object sender, EventArgs e)
        {
            try
            {

                // PickFile returns null when the user cancels, which leaves any earlier attachment
                // in place. Any exception from the picker or the view model is caught and dropped.
                var file = await CrossFilePicker.Current.PickFile();
                if (file != null)
                {
                    ChequesVM.file = file;
                    ChequesVM.imageUpLoad.DataArray = file.DataArray;
                    ChequesVM.imageUpLoad.FileName = file.FileName;
                    ChequesVM.imageUpLoad.FilePath = file.FilePath;
                    txtAttachment.Text = file.FileName;
                }

            }
            catch (Exception ex)
            {
            }

        }
        async void SaveChequesHandler(object sender, EventArgs e)
        {
            // The save button only validates that the cheque number is non-empty, the amount is a
            // number and a bank with a non-zero Id was chosen; the date always has a value from
            // the picker.
            if (!string.IsNullOrEmpty(NoEntry.Text) && decimal.TryParse(AmountEntry.Text, out decimal amount) && (selctedBank.Id != 0))
            {
                chequesModel.BranchId = InfoData.userData.Privilage.BranchId;
                chequesModel.OfficeId = InfoData.userData.Privilage.OfficeId;
                // This is reached only after TryParse succeeded, so amount already holds the
                // value, parsed with the current culture. For example, "1500" gives 1500m.
                if (AmountEntry.Text != string.Empty)
                {
                    chequesModel.ChequeAmount = amount;

                }

                // Because of the invariant culture and the fixed pattern, the result is always
                // year/month/day with two-digit month and day and slash separators, whatever the
                // device culture.
                chequesModel.ChequeDueDate = ChequesDatePicker.Date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                chequesModel.ChequeNo = NoEntry.Text;
                chequesModel.CreatedBy = InfoData.userData.UserId;
                chequesModel.CreationDate = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                chequesModel.DrawerBank = selctedBank.Id;
                chequesModel.EditedBy = InfoData.userData.UserId;
                chequesModel.EditingDate = null;
                chequesModel.GroupId = InfoData.userData.Privilage.GroupId;
                chequesModel.Id = 0;
                chequesModel.OnlineCollectionId = null;
                chequesModel.BankData = selctedBank.Name;
                // The attachment is keyed by the cheque number. With no picked file it carries an
                // empty byte array and an empty file name.
                chequesModel.Attach = new AttachmentModel();
                chequesModel.Attach.Key = NoEntry.Text;
                chequesModel.Attach.pathFile = ChequesVM.file != null ? ChequesVM.file.DataArray : new byte[] { };
                chequesModel.Attach.fileName = ChequesVM.file != null ? ChequesVM.file.FileName : "";
                // The message is sent with AddChequesPage as the sender type, so only subscribers
                // registered for that sender type receive the cheque.
                MessagingCenter.Send<AddChequesPage, OnlineCollectionChequesModel>(this, "Reseved Data", chequesModel);
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("", "Plese fill all fields", "ok");
            }



        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the static field on each appearance keeps the next instance from seeing an
            // earlier cheque. Values already copied into the entries stay.
            if (Resevdmodel != null)
            {
                Resevdmodel = null;
            }

        }
    }
}
