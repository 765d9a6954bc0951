using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DebtCollectionApp.Resources;
using DebtCollectionApp.CustomRenderers;
using System.Net.Http;
using Newtonsoft.Json;
using System.Diagnostics;
using DebtCollectionApp.PopUp;
using System.Threading.Tasks;
using DebtCollectionApp.Model;
using DebtCollectionApp.ViewModel;
using DebtCollectionApp.RepeaterView;
using DebtCollectionApp.Pages.PopUp;
using DebtCollectionApp.InterFaces;
using DebtCollectionApp.Services;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectionPage : ContentPage
    {
        #region Protected Methods        
        ObservableCollection<ChequeInfoCustomer> PennyChequeList = new ObservableCollection<ChequeInfoCustomer>();
        ObservableCollection<ChequeInfoCustomer> NormalChqList = new ObservableCollection<ChequeInfoCustomer>();
        public CollectionPage()
        {
            #region Init
            try
            {

                InitializeComponent();
                BindingContext = new CollectionVM();
                var syncConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
                if (syncConnected)
                {
                    // The task is started and not awaited, so the constructor goes on to the
                    // customer lookup below before either list is filled. An exception thrown
                    // inside this task does not reach the catch block of the constructor.
                    Task.Factory.StartNew(async () =>
                    {
                        // Penny cheques are fetched before the normal cheques. Neither list is
                        // attached to its view until both fetches have finished.
                        var CHQDataList = await App.Instance.Hub.PennyChequeManager.GetAllPennyChequeInfo();
                        foreach (var chqList in CHQDataList)
                        {
                            PennyChequeList.Add(chqList);
                        }
                        var ChqDataObjNormalChq = await App.Instance.Hub.ChequeManager.GetAllTocollectCheque();
                        foreach (var normal in ChqDataObjNormalChq)
                        {
                            NormalChqList.Add(normal);

                        }
                        lvNormalChq.ItemsSource = NormalChqList;
                        lvPennyChq.ItemsSource = PennyChequeList;
                    });
                }
                else
                {

                    // With no internet access, both lists are read from local storage, in the same
                    // order as the online branch. Here they are attached before the constructor
                    // returns.
                    var CHQDataList = App.Instance.Hub.PennyChequeManager.FetchData();
                    foreach (var chqList in CHQDataList)
                    {
                        PennyChequeList.Add(chqList);
                    }
                    var ChqDataObjNormalChq = App.Instance.Hub.ChequeManager.FetchData();
                    foreach (var normal in ChqDataObjNormalChq)
                    {
                        NormalChqList.Add(normal);

                    }
                    lvNormalChq.ItemsSource = NormalChqList;
                    lvPennyChq.ItemsSource = PennyChequeList;
                }
            }
            catch (Exception ex)
            {
                // Error Log Updating
                Debug.WriteLine(ex);
                ErrorLog.WriteToErrorLogFile(ex.Message);
            }
            #endregion
            // If no customer ID has been stored, this returns 0, and that value is passed to the
            // lookup below unchanged.
            var CustID = Preferences.Get(Constants.CustomerID, 0);
            // This runs outside the try block, so an exception from the lookup or from reading
            // Name leaves the constructor.
            txtCustName.Text = App.Instance.Hub.Customer.QueryCustomerByID(CustID).Name;
            // These three views bind to the static TappedCollectionPage, not to the CollectionVM
            // instance set as the page's BindingContext.
            lblDownload.BindingContext = CollectionVM.TappedCollectionPage;
            SelectedCustomerStack.BindingContext = CollectionVM.TappedCollectionPage;
            CustomerDetailView.BindingContext = CollectionVM.TappedCollectionPage;
        }
        #endregion

        // Row template of a cheque: number, due date, amount and bank, split by gray separators
        private DataTemplate ChequeItemTemplate => new DataTemplate(CreateChequeItemView);

        /// <summary>
        /// Builds one rectangular cheque row. Labels go in columns 0 to 3, and each column gets a
        /// separator on its right edge.
        /// </summary>
        private View CreateChequeItemView()
        {
            var frame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                BorderColor = Color.Gray,
                CornerRadius = 10f
            };
            // The style is looked up by key when the view is built, so a FrameStyle resource
            // overrides the inline padding, colours and corner radius it sets.
            frame.SetDynamicResource(VisualElement.StyleProperty, "FrameStyle");

            var grid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(CreateChequeLabel(0, "ChequeNo"));
            grid.Children.Add(CreateChequeLabel(1, "ChequeDueDate"));
            grid.Children.Add(CreateChequeLabel(2, "ChequeAmount"));
            grid.Children.Add(CreateChequeLabel(3, "BankData"));

            // Column 3 also receives a separator, so the row has a line at its far right as well
            // as between the fields.
            for (int column = 0; column < 4; column++)
            {
                grid.Children.Add(CreateColumnSeparator(column));
            }

            frame.Content = grid;
            return frame;
        }

        private static Label CreateChequeLabel(int column, string bindingPath)
        {
            var label = new Label
            {
                Margin = new Thickness(10),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(label, column);
            label.SetDynamicResource(VisualElement.StyleProperty, "DesciptionLabelStyle");
            // The binding path resolves against each row's item, for example a
            // ChequeInfoCustomer's ChequeNo.
            label.SetBinding(Label.TextProperty, bindingPath);
            // This is set after the dynamic style, so the colour set here takes precedence over
            // any TextColor in DesciptionLabelStyle.
            label.TextColor = Color.DarkGray;
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        private static BoxView CreateColumnSeparator(int column)
        {
            var separator = new BoxView
            {
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 2
            };
            Grid.SetColumn(separator, column);
            return separator;
        }
    }
}
