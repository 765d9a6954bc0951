/*
 * Builds the collection page in code. It creates a view model, sets it as the binding context, and
 * stacks the client name, the receipt, cash and notes entries, a cheque list with a header row,
 * totals, and skip and save buttons. A hidden printer view and a loading overlay bound to
 * IsLoading sit over that stack in one grid inside a scroll view.
 */
namespace DebtCollectionApp.Pages.TapPages {
    using Xamarin.Forms;
    using DebtCollectionApp.ViewModel;
    using DebtCollectionApp.CustomRenderers;
    using DebtCollectionApp.Services;
    using DebtCollectionApp.View;
    using DebtCollectionApp.Resources;
    
    
    public partial class CollectionPage : ContentPage {
        private CollectionViewModel CollectionVM;
        private Label CustomerFilterEntry;
        private CustomEntry ManualReciptNoEntry;
        private CustomEntry CashAmountEntry;
        private CustomEntry NotesEntry;
        private CollectionView ChequesList;
        private Label TotalOfCheque;
        /// <summary>
        /// Bound to CashAmountEntry's Text, not the view model, so it shows the cash exactly as
        /// typed.
        /// </summary>
        private Label CashLabel;
        private PrinterPage PrinterView;

        private void InitializeComponent() {
            CollectionVM = new CollectionViewModel();
            Title = AppResources.Collection;
            BackgroundImageSource = "backGrondImage";
            BindingContext = CollectionVM;

            // Selected client
            CustomerFilterEntry = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("DesciptionLabelStyle"),
                Text = InfoData.ClientNameSelected,
                TextColor = Color.Black,
                Visual = VisualMarker.Material
            };
            var customerImage = new Image {
                HorizontalOptions = LayoutOptions.Start,
                Source = new FontImageSource {
                    FontFamily = "FA-S",
                    Glyph = "\uF0B0",
                    Size = Device.GetNamedSize(NamedSize.Medium, typeof(FontImageSource)),
                    Color = Color.LightGray
                }
            };
            var customerFrame = new Frame {
                Margin = new Thickness(20, 0),
                CornerRadius = 10,
                IsEnabled = false,
                Content = new StackLayout {
                    FlowDirection = Device.FlowDirection,
                    Orientation = StackOrientation.Horizontal,
                    Children = { CustomerFilterEntry, customerImage }
                }
            };

            // Receipt, cash and notes entries
            ManualReciptNoEntry = new CustomEntry {
                Placeholder = AppResources.ManualReciptNo
            };
            var receiptFrame = new Frame {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(10, 5),
                CornerRadius = 10,
                Content = ManualReciptNoEntry
            };

            CashAmountEntry = new CustomEntry {
                Keyboard = Keyboard.Numeric,
                Placeholder = AppResources.CashAmount
            };
            CashAmountEntry.SetBinding(Entry.TextProperty, "Cash");
            CashAmountEntry.TextChanged += CashEntryHandler;
            var cashFrame = new Frame {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(10, 5),
                CornerRadius = 10,
                Content = CashAmountEntry
            };

            NotesEntry = new CustomEntry {
                Placeholder = AppResources.Notes
            };
            var notesFrame = new Frame {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(10, 5),
                CornerRadius = 10,
                Content = NotesEntry
            };

            // Cheques caption
            var chequesCaptionFrame = new Frame {
                Margin = new Thickness(20, 0),
                BackgroundColor = Color.White,
                CornerRadius = 10,
                Style = GetResource<Style>("FrameStyle"),
                Content = new Label {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = GetResource<Style>("DesciptionLabelStyle"),
                    Text = AppResources.ChequesFream,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.FillAndExpand
                }
            };

            // Cheques table header
            var headerGrid = new Grid {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                RowDefinitions = { new RowDefinition { Height = 40 } }
            };
            headerGrid.Children.Add(CreateHeaderLabel(AppResources.No, 0));
            headerGrid.Children.Add(CreateHeaderLabel(AppResources.DueDate, 1));
            headerGrid.Children.Add(CreateHeaderLabel(AppResources.Amount, 2));
            headerGrid.Children.Add(CreateHeaderLabel(AppResources.Bank, 3));
            headerGrid.Children.Add(CreateHeaderSeparator(0));
            headerGrid.Children.Add(CreateHeaderSeparator(1));
            headerGrid.Children.Add(CreateHeaderSeparator(2));
            headerGrid.Children.Add(CreateHeaderSeparator(3));
            var headerFrame = new Frame {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("FrameStyle"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = headerGrid
            };

            // Cheques list with add button
            ChequesList = new CollectionView {
                Margin = new Thickness(20, 0),
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) {
                    VerticalItemSpacing = 5
                },
                ItemTemplate = ChequeItemTemplate
            };
            ChequesList.SelectionChanged += SelctedItemHandler;

            var addChequeButton = new Button {
                BackgroundColor = Color.Transparent,
                ImageSource = new FontImageSource {
                    FontFamily = "FA-S",
                    Glyph = "\uF067",
                    Size = 32,
                    Color = GetResource<Color>("WhiteColor")
                }
            };
            addChequeButton.Clicked += AddNewChequesHandler;
            var addChequeFrame = new Frame {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(0),
                BackgroundColor = GetResource<Color>("PrimeryColor"),
                CornerRadius = 150,
                HeightRequest = 90,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Content = addChequeButton
            };

            var chequesGrid = new Grid {
                Children = { ChequesList, addChequeFrame }
            };
            var chequesLayout = new StackLayout {
                HeightRequest = 500,
                Children = { headerFrame, chequesGrid }
            };

            // Totals
            TotalOfCheque = new Label {
                Style = GetResource<Style>("ValuePropertyLabel")
            };
            TotalOfCheque.SetBinding(Label.TextProperty, "Total");
            var chequeTotalLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label { Style = GetResource<Style>("NamePropertyLabel"), Text = AppResources.TotalOfCheque },
                    TotalOfCheque
                }
            };

            CashLabel = new Label {
                BindingContext = CashAmountEntry,
                Style = GetResource<Style>("ValuePropertyLabel")
            };
            CashLabel.SetBinding(Label.TextProperty, "Text");
            var cashTotalLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label { Style = GetResource<Style>("NamePropertyLabel"), Text = AppResources.Cash },
                    CashLabel
                }
            };

            var totalLabel = new Label {
                Style = GetResource<Style>("ValuePropertyLabel")
            };
            totalLabel.SetBinding(Label.TextProperty, "TotalOfMane");
            var totalLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label { Style = GetResource<Style>("NamePropertyLabel"), Text = AppResources.Total },
                    totalLabel
                }
            };

            var totalsLayout = new StackLayout {
                Margin = new Thickness(20, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 50,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { chequeTotalLayout, cashTotalLayout, totalLayout }
            };

            // Skip and save buttons
            var skipButton = new Button {
                CornerRadius = 10,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HeightRequest = 75,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("LoginBtnStyle"),
                Text = "Skip"
            };
            skipButton.Clicked += SkipReasonEventHandler;

            var saveButton = new Button {
                CornerRadius = 10,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HeightRequest = 75,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("LoginBtnStyle"),
                Text = AppResources.Save
            };
            saveButton.Clicked += SaveCollectionDataHandler;

            var buttonsLayout = new StackLayout {
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { skipButton, saveButton }
            };

            var mainLayout = new StackLayout {
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 15,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    customerFrame,
                    receiptFrame,
                    cashFrame,
                    notesFrame,
                    chequesCaptionFrame,
                    chequesLayout,
                    totalsLayout,
                    buttonsLayout
                }
            };

            // Printer and loading overlay
            PrinterView = new PrinterPage {
                IsVisible = false
            };

            var loadingFrame = new Frame {
                BackgroundColor = Color.Black,
                Opacity = 0.2
            };
            loadingFrame.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var loadingIndicator = new ActivityIndicator {
                HeightRequest = 150,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150,
                Color = GetResource<Color>("PrimeryColor")
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var rootGrid = new Grid {
                Children = { mainLayout, PrinterView, loadingFrame, loadingIndicator }
            };

            Content = new ScrollView {
                Content = rootGrid
            };
        }

        private static Label CreateHeaderLabel(string text, int column) {
            var label = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = GetResource<Style>("TitleLabelStyle"),
                Text = text,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Shares its column with a separator.
            Grid.SetColumn(label, column);
            return label;
        }

        private static BoxView CreateHeaderSeparator(int column) {
            var separator = new BoxView {
                BackgroundColor = GetResource<Color>("PrimeryColor"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 2
            };
            // EndAndExpand with width 2 draws the line at the column's right edge.
            Grid.SetColumn(separator, column);
            return separator;
        }

        /// <summary>
        /// Unchecked cast, so a wrong type for the key throws InvalidCastException.
        /// </summary>
        private static T GetResource<T>(string key) {
            return (T)Application.Current.Resources[key];
        }
    }
}
