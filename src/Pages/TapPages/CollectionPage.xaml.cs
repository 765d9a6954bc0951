/*
 * Records one collection, made of a cash amount and a list of cheques, keeps its running totals
 * and then saves it and opens the printer view. Cheques come in through the MessagingCenter
 * message "Reseved Data" from either AddChequesPopup or AddChequesPage. Each one is added to the
 * list and to CollectionVM.Total. CollectionVM.TotalOfMane is kept equal to Total plus Cash, so
 * every path that adds, removes or edits a cheque, or changes the cash, recomputes it right after
 * changing Total or Cash. Saving fills MasterCollection from the entries, hands it to CollectionVM
 * with the cheque list and then feeds PrinterView.
 */
namespace DebtCollectionApp.Pages.TapPages
{
    #region ... Using ...
    using DebtCollectionApp.CustomRenderers;
    using DebtCollectionApp.Models;
    using DebtCollectionApp.Services;
    using DebtCollectionApp.ViewModel;
    using DebtCollectionApp.View;
    using Rg.Plugins.Popup.Extensions;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    #endregion

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectionPage : ContentPage
    {
        #region ... Properties & Data Memebers ...

        public int arpAccount;
        /// <summary>
        /// Set while a save is running, so a second tap on save does nothing until the first has
        /// finished or failed its checks.
        /// </summary>
        private bool isBusy = false;  
        /// <summary>
        /// The cheques shown on the page and sent on save and to the printer; delete and edit
        /// remove items from it.
        /// </summary>
        public ObservableCollection<OnlineCollectionChequesModel> addChequesList { get; set; }
        = new ObservableCollection<OnlineCollectionChequesModel>();
        /// <summary>
        /// The copy of the last cheque received; a new one is made for each cheque added to
        /// addChequesList2.
        /// </summary>
        public OnlineCollectionChequesModelTo chequesModel2 = new OnlineCollectionChequesModelTo();
        /// <summary>
        /// Gets a copy of every cheque received; the shown code only adds to it and never removes
        /// from it.
        /// </summary>
        public ObservableCollection<OnlineCollectionChequesModelTo> addChequesList2
        { get; set; } = new ObservableCollection<OnlineCollectionChequesModelTo>();
        /// <summary>
        /// One instance for the page's lifetime, overwritten field by field on each save.
        /// </summary>
        public OnlineCollectionMasterModel MasterCollection { get; set; }
        = new OnlineCollectionMasterModel();
        #endregion

        #region ... Constructors ...
        public CollectionPage()
        {
            InitializeComponent();
            // The list view is bound to the collection itself, so each Add and Remove shows at
            // once.
            ChequesList.ItemsSource = addChequesList;
            // The view model's totals are reset, so a new page starts from zero cash and zero
            // cheques.
            CollectionVM.Total = 0.0M;
            CollectionVM.Cash = default(decimal);
            // resev data from  AddChequesPopup, and from AddChequesPage after an edit
            Action<object, OnlineCollectionChequesModel> received = (senderfrom, value) =>
            {
                // A message whose ChequeNo is empty adds no cheque and leaves every total as it
                // was.
                if (value.ChequeNo != String.Empty)
                {
                    chequesModel2 = new OnlineCollectionChequesModelTo();
                    chequesModel2.BranchId = value.BranchId;
                    chequesModel2.ChequeAmount = value.ChequeAmount;
                    chequesModel2.ChequeDueDate = Convert.ToDateTime(value.ChequeDueDate);
                    chequesModel2.ChequeNo = value.ChequeNo;
                    chequesModel2.CreatedBy = value.CreatedBy;
                    chequesModel2.CreationDate = value.CreationDate;
                    chequesModel2.DrawerBank = value.DrawerBank;
                    chequesModel2.EditedBy = value.EditedBy;
                    chequesModel2.EditingDate = value.EditingDate;
                    chequesModel2.GroupId = value.GroupId;
                    chequesModel2.Id = value.Id;
                    chequesModel2.OfficeId = value.OfficeId;
                    chequesModel2.OnlineCollectionId = value.OnlineCollectionId;

                    // The attachment is kept in CollectionVM.Attachment and is not copied onto
                    // chequesModel2.
                    CollectionVM.Attachment.Add(value.Attach);
                    addChequesList.Add(value);
                    addChequesList2.Add(chequesModel2);

                    MessagingCenter.Unsubscribe<OnlineCollectionChequesModel>(this, "Reseved Data");
                    // calculat total after adding 
                    CollectionVM.Total = CollectionVM.Total + value.ChequeAmount;
                    // Example: Total 100 and Cash 20, then a cheque of 50 arrives; Total becomes
                    // 150 and TotalOfMane 170.
                    CollectionVM.TotalOfMane = CollectionVM.Total + CollectionVM.Cash;
                    return;
                }
                MessagingCenter.Unsubscribe<OnlineCollectionChequesModel>(this, "Reseved Data");
            };
            // The same handler serves both senders, so a new cheque and an edited one take the
            // same path.
            MessagingCenter.Subscribe<AddChequesPopup, OnlineCollectionChequesModel>(this, "Reseved Data", received);
            MessagingCenter.Subscribe<AddChequesPage, OnlineCollectionChequesModel>(this, "Reseved Data", received);
        }
        #endregion

        #region ... Events && Commands && Datasource && Methods ....

        private void CalculateCashAndCheque(decimal? Cash, decimal? Cheque)
        {
            // Sets TotalOfMane only when exactly one of the two values is given; when both or
            // neither are given, TotalOfMane keeps its value.
            if (Cash.HasValue || Cheque.HasValue)
            {
                if (Cash.HasValue && !Cheque.HasValue)
                {
                    CollectionVM.TotalOfMane = Cash.GetValueOrDefault(0.0M);
                }
                if (Cheque.HasValue && !Cash.HasValue)
                {
                    CollectionVM.TotalOfMane = Cheque.GetValueOrDefault(0.0M);
                }
            }
        } //Calculat Cash And Cheque 

        private async void AddNewChequesHandler(object sender, EventArgs e)
        {
            // The popup sends the new cheque back through "Reseved Data", which the constructor's
            // handler adds to the list.
            await Navigation.PushPopupAsync(new AddChequesPopup());
            MessagingCenter.Unsubscribe<OnlineCollectionChequesModel>(this, "Reseved Data");
        } // Add new CSheques

        private async void SelctedItemHandler(object sender, SelectionChangedEventArgs e)
        {
            // select is null when the selection is cleared; Delet and Edit then do nothing.
            var select = e.CurrentSelection.FirstOrDefault() as OnlineCollectionChequesModel;
            // Cancel or a dismissed sheet matches no case, so nothing changes.
            string selectAction = await DisplayActionSheet(string.Empty, "Cancel", null, new string[] { "Delet", "Edit" });/// select action
            switch (selectAction)
            {
                case "Delet":
                    if (e.CurrentSelection.FirstOrDefault() is OnlineCollectionChequesModel)
                    {
                        addChequesList.Remove(select);
                        // Example: Total 150 and Cash 20, then a cheque of 50 is deleted; Total
                        // becomes 100 and TotalOfMane 120.
                        CollectionVM.Total = CollectionVM.Total - select.ChequeAmount;
                        CollectionVM.TotalOfMane = CollectionVM.Total + CollectionVM.Cash;
                    }
                    break;
                case "Edit" when select != null:
                    // The cheque is sent to the AddChequesPage created for it and its amount taken
                    // off before the page opens; the edited cheque is counted again only when it
                    // comes back through "Reseved Data".
                    var chequePage = new AddChequesPage();
                    MessagingCenter.Send(this, "Reseved", select);
                    CollectionVM.Total = CollectionVM.Total - select.ChequeAmount;
                    CollectionVM.TotalOfMane = CollectionVM.Total + CollectionVM.Cash;
                    // push yo the selected page
                    await Navigation.PushModalAsync(chequePage);
                    // PushModalAsync completes once the page is shown, so the old entry leaves the
                    // list while the edit is open and the edited cheque is added again when it is
                    // sent back.
                    addChequesList.Remove(select);
                    break;
            }
        }  // selected item 

        private async void SaveCollectionDataHandler(object sender, EventArgs e)
        {
            if (isBusy == false)
            {
                isBusy = true;

                // On any other status page the save does nothing and shows no alert.
                if (InfoData.StatusPage == Utility.StatusPage.Collection)
                {
                    #region ... filling Master Online collection model form UI ....
                    // An untouched entry (null Text) fails these checks like an emptied one.
                    if (!string.IsNullOrEmpty(CustomerFilterEntry.Text) && !string.IsNullOrEmpty(ManualReciptNoEntry.Text))
                    {
                        // The cheques plus the cash must give a non-zero total, notes are
                        // required, and the cash field may be left empty or must parse as a
                        // decimal.
                        if (CollectionVM.TotalOfMane != default(decimal) && !string.IsNullOrEmpty(NotesEntry.Text) && (string.IsNullOrEmpty(CashAmountEntry.Text) || decimal.TryParse(CashAmountEntry.Text, out _)))
                        {
                            MasterCollection.ArpAccount = InfoData.ClientAccountSelected.id;
                            MasterCollection.BranchId = InfoData.userData.Privilage.BranchId;
                            MasterCollection.OfficeId = InfoData.userData.Privilage.OfficeId;
                            MasterCollection.GroupId = InfoData.userData.Privilage.GroupId;
                            // An empty cash field is saved as zero; text that is not a number was
                            // refused above.
                            MasterCollection.CashAmount = string.IsNullOrEmpty(CashAmountEntry.Text) ? decimal.Zero : Convert.ToDecimal(CashAmountEntry.Text);
                            MasterCollection.CreatedBy = InfoData.userData.UserId;
                            // Invariant culture keeps the date as year/month/day with slashes,
                            // whatever the device culture is.
                            MasterCollection.CreationDate = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                            MasterCollection.EditedBy = InfoData.userData.UserId;
                            MasterCollection.EditingDate = null;
                            // Id 0 and an empty ReceiptImage are sent with every save of this
                            // page.
                            MasterCollection.Id = 0;
                            MasterCollection.ReceiptImage = string.Empty;
                            MasterCollection.Receiptnotes = NotesEntry.Text;
                            MasterCollection.ManualReceiptNo = ManualReciptNoEntry.Text;
                            #endregion

                            #region .... PROTOTYPE checking and posted data to print ...
                            var load = await CollectionVM.OnlineCollectionModelLoadData(MasterCollection, addChequesList);
                            // When loading fails, the page returns without an alert, so any
                            // message comes from CollectionVM.
                            if (load == false)
                            {
                                isBusy = false;
                                return;
                            }

                            // The printer gets the view model's Cash and Total, not
                            // MasterCollection.CashAmount parsed from the entry.
                            PrinterView.PrinterVM.SetRecipt(MasterCollection, addChequesList, CollectionVM.Cash, CollectionVM.Total);
                            PrinterView.IsVisible = true;
                            isBusy = false;
                            return;
                            #endregion

                        }
                    }
                    // Reached when any of the checks above fails.
                    await DisplayAlert("", "Plese fill all fields", "ok");
                }
                isBusy = false;
            }
        }// Save CollectionData 

        private void CashEntryHandler(object sender, TextChangedEventArgs e)
        {
            // Null Text is not equal to string.Empty, so an entry without text takes this branch
            // like one with text.
            if (CashAmountEntry.Text != string.Empty)
            {
                CollectionVM.TotalOfMane = CollectionVM.Total + CollectionVM.Cash;
                return;
            }
            // Text is empty on this path, so exactly one of the two branches below runs and sets
            // the final TotalOfMane.
            CollectionVM.TotalOfMane = CollectionVM.Total + CollectionVM.Cash;
            if (CashAmountEntry.Text == string.Empty && CollectionVM.Total == decimal.Zero)
            {
                CollectionVM.TotalOfMane = decimal.Zero;
                CollectionVM.Cash = decimal.Zero;
                return;
            }
            // Example: Total 150 and the cash field is cleared; Cash becomes 0 and TotalOfMane
            // 150.
            if (CashAmountEntry.Text == string.Empty && CollectionVM.Total != decimal.Zero)
            {
                CollectionVM.Cash = decimal.Zero;
                CollectionVM.TotalOfMane = CollectionVM.Total;
            }
        } // Cash Valu changes

        private async void SkipReasonEventHandler(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new SkipReasonPopup());
        } //Skip Reason

        private async void OnSelectPrinter(object sender, EventArgs e)
        {
        } // Select Printer



        #endregion
    }
}
