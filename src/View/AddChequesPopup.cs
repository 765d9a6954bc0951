/*
 * Collects one cheque's number, amount, due date, drawer bank and optional attachment in a popup,
 * then sends the finished record through MessagingCenter as "Reseved Data" and closes itself. A
 * CollectionPage can pass a cheque in under "Reseved". The handler stores it in static fields, and
 * the constructor prefills the number and amount from the static model. OnAppearing then clears
 * that model. The chosen bank and the attachment are held until Save reads them.
 */
namespace DebtCollectionApp.View {
    using System;
    
    
    /// <summary>
    ///AddChequesPopup
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AddChequesPopup : global::Rg.Plugins.Popup.Pages.PopupPage {

        /// <summary>
        /// Static, so every instance of the popup shares it. It starts as an empty model, is
        /// replaced by a received cheque, and is set to null in OnAppearing.
        /// </summary>
        public static DebtCollectionApp.Models.OnlineCollectionChequesModel Resevdmodel = new DebtCollectionApp.Models.OnlineCollectionChequesModel();

        public static string resa;

        /// <summary>
        /// Holds a copy of the picked bank's Id and Name. An Id of 0, the default, counts as no
        /// bank chosen when saving.
        /// </summary>
        private DebtCollectionApp.Models.BankData selctedBank = new DebtCollectionApp.Models.BankData();
        
        public System.Collections.ObjectModel.ObservableCollection<DebtCollectionApp.Models.OnlineCollectionChequesModel> addChequesList = new System.Collections.ObjectModel.ObservableCollection<DebtCollectionApp.Models.OnlineCollectionChequesModel>();

        /// <summary>
        /// One instance per popup, overwritten field by field on each save and then sent as the
        /// message payload.
        /// </summary>
        public DebtCollectionApp.Models.OnlineCollectionChequesModel chequesModel = new DebtCollectionApp.Models.OnlineCollectionChequesModel();

        public AddChequesPopup() {
            this.InitializeComponent();

            // The handler unsubscribes after the first "Reseved" message, whatever its cheque
            // number, and stores the cheque only when the number is not empty. Only messages sent
            // with CollectionPage as the sender type reach it.
            global::Xamarin.Forms.MessagingCenter.Subscribe<DebtCollectionApp.Pages.TapPages.CollectionPage, DebtCollectionApp.Models.OnlineCollectionChequesModel>(this, "Reseved", (senderfrom, value) =>
            {

                if (value.ChequeNo != string.Empty)
                {

                    resa = value.ChequeNo;
                    Resevdmodel = value;
                    global::Xamarin.Forms.MessagingCenter.Unsubscribe<DebtCollectionApp.Pages.TapPages.CollectionPage, DebtCollectionApp.Models.OnlineCollectionChequesModel>(this, "Reseved");
                }
                else
                {
                    global::Xamarin.Forms.MessagingCenter.Unsubscribe<DebtCollectionApp.Pages.TapPages.CollectionPage, DebtCollectionApp.Models.OnlineCollectionChequesModel>(this, "Reseved");
                }

            }, null);
            // Reads the static model as it stands at construction, so a cheque stored earlier
            // prefills the entries. The amount is shown with ToString in the current culture.
            if (Resevdmodel != null)
            {
                NoEntry.Text = Resevdmodel.ChequeNo;
                AmountEntry.Text = Resevdmodel.ChequeAmount.ToString();

            }

        }

        private void SelctedBankHandler(object sender, System.EventArgs e)
        {
            var s = sender as global::Xamarin.Forms.Picker;

            // The selected item is copied into selctedBank rather than kept by reference. A null
            // or non-BankData selection leaves the previous bank in place.
            var pickerItem = s.SelectedItem as Models.BankData;

            if (pickerItem != null)
            {
                selctedBank.Id = pickerItem.Id;
                selctedBank.Name = pickerItem.Name;
            }
        }
        /// <summary>
        /// Returns null when the BindingContext is not an AddChequesViewModel. The attachment and
        /// save handlers use it without checking.
        /// </summary>
        private DebtCollectionApp.ViewModel.AddChequesViewModel ChequesVM
        {
            get
            {
                return (this.BindingContext as DebtCollectionApp.ViewModel.AddChequesViewModel);
            }
            set
            {
                this.BindingContext = value;
            }
        }

        private async void SelectAttachmentBtn(object sender, System.EventArgs e)
        {

            try
            {
                Plugin.FilePicker.Abstractions.FileData file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();

                // Cancelling the picker gives null, which leaves any earlier attachment unchanged.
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

        private async void SaveChequesHandler(object sender, System.EventArgs e)
        {
            // Saving needs a cheque number, an amount that parses as a decimal and a chosen bank.
            // Otherwise an alert is shown and the popup stays open.
            if (!string.IsNullOrEmpty(NoEntry.Text) && decimal.TryParse(AmountEntry.Text, out decimal amount) && selctedBank.Id != 0)
            {
                chequesModel.BranchId = Services.InfoData.userData.Privilage.BranchId;
                chequesModel.OfficeId = Services.InfoData.userData.Privilage.OfficeId;

                if (AmountEntry.Text != string.Empty)
                {
                    // The amount was parsed with the current culture; non-numeric text, for example
                    // "12a", was refused above.
                    chequesModel.ChequeAmount = amount;

                }

                // The invariant culture keeps the '/' separator and Gregorian calendar on every
                // device locale.
                chequesModel.ChequeDueDate = ChequesDatePicker.Date.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                chequesModel.ChequeNo = NoEntry.Text;
                chequesModel.CreatedBy = Services.InfoData.userData.UserId;
                chequesModel.CreationDate = DateTime.Now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                chequesModel.DrawerBank = selctedBank.Id;
                chequesModel.EditedBy = Services.InfoData.userData.UserId;
                chequesModel.EditingDate = null;
                chequesModel.GroupId = Services.InfoData.userData.Privilage.GroupId;
                chequesModel.Id = 0;
                chequesModel.OnlineCollectionId = null;
                chequesModel.BankData = selctedBank.Name;
                chequesModel.Attach = new Models.AttachmentModel();
                chequesModel.Attach.Key = NoEntry.Text;
                // With no attachment picked, an empty byte array and an empty file name are sent.
                // The attachment key is always the cheque number.
                chequesModel.Attach.pathFile = ChequesVM.file != null ? ChequesVM.file.DataArray : new byte[0];
                chequesModel.Attach.fileName = ChequesVM.file != null ? ChequesVM.file.FileName : "";

                // To receive the record, a subscriber must use AddChequesPopup as the sender type
                // and the message "Reseved Data". The popup is closed only after the record is
                // sent.
                global::Xamarin.Forms.MessagingCenter.Send<View.AddChequesPopup, DebtCollectionApp.Models.OnlineCollectionChequesModel>(this, "Reseved Data", chequesModel);

                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(this.Navigation);
            }
            else
            {
                await this.DisplayAlert("", "Plese fill all fields", "ok");

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing the model here stops a cheque that prefilled this popup from prefilling
            // later ones, unless a new "Reseved" message stores another.
            if (Resevdmodel != null)
            {
                Resevdmodel = null;
            }
        }
    }
}
