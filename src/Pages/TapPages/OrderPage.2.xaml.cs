using DebtCollectionApp.CustomRenderers;
using DebtCollectionApp.Models;
using DebtCollectionApp.Resources;
using DebtCollectionApp.Services;
using DebtCollectionApp.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage
    {
        private CollectionViewModel CollectionVM;
        private DatePicker DateOrder;
        private Label CustomerFilterEntry;
        private CustomEntry NotesEntry;
        private Picker BranchPicker;

        public OrderPage()
        {
            InitializeComponent();
            // InitializeComponent builds the page in code and assigns DateOrder, so it must run
            // before this line. Earlier dates cannot be picked after this.
            DateOrder.MinimumDate = DateTime.Now;
            // The catalogue load is posted to the main thread so the constructor returns before
            // the async call finishes. Lists stay empty until it completes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await CollectionVM.GetProductCatalogs();
            });
        }

        /// <summary>
        /// The view model is created and set as BindingContext before any SetBinding call, so every
        /// binding path below resolves against CollectionVM.
        /// </summary>
        private void InitializeComponent()
        {
            CollectionVM = new CollectionViewModel();
            Title = AppResources.Order;
            BackgroundImageSource = "backGrondImage";
            BindingContext = CollectionVM;

            var mainStack = new StackLayout();

            // Order date
            var dateStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            dateStack.Children.Add(new Label
            {
                Style = GetResource<Style>("DesciptionLabelStyle"),
                Text = AppResources.OrderDate,
                TextColor = Color.Gray
            });
            DateOrder = new DatePicker
            {
                Format = "yyyy/MM/dd",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            dateStack.Children.Add(DateOrder);
            mainStack.Children.Add(new Frame
            {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(10, 5),
                CornerRadius = 10,
                Content = dateStack
            });

            // Selected client
            var clientStack = new StackLayout
            {
                FlowDirection = Device.FlowDirection,
                Orientation = StackOrientation.Horizontal
            };
            CustomerFilterEntry = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("DesciptionLabelStyle"),
                Text = InfoData.ClientNameSelected,
                TextColor = Color.Black,
                Visual = VisualMarker.Material
            };
            clientStack.Children.Add(CustomerFilterEntry);
            clientStack.Children.Add(CreateFilterIcon());
            mainStack.Children.Add(new Frame
            {
                Margin = new Thickness(20, 0),
                CornerRadius = 10,
                IsEnabled = false,
                Content = clientStack
            });

            // Notes
            NotesEntry = new CustomEntry
            {
                Placeholder = AppResources.Notes,
                Style = GetResource<Style>("EntryStyle")
            };
            mainStack.Children.Add(new Frame
            {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(10, 5),
                CornerRadius = 10,
                Content = NotesEntry
            });

            // Branch
            var branchStack = new StackLayout
            {
                FlowDirection = Device.FlowDirection,
                Orientation = StackOrientation.Horizontal
            };
            BranchPicker = new Picker
            {
                Title = AppResources.Branch,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemDisplayBinding = new Binding("Name"),
                Style = GetResource<Style>("PickerStyle")
            };
            BranchPicker.SetBinding(Picker.ItemsSourceProperty, "BranchList");
            BranchPicker.SelectedIndexChanged += SelctedBranchHandler;
            branchStack.Children.Add(BranchPicker);
            branchStack.Children.Add(CreateFilterIcon());
            mainStack.Children.Add(new Frame
            {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(10, 5),
                CornerRadius = 10,
                Content = branchStack
            });

            // Catalogues
            var emptyStack = new StackLayout();
            emptyStack.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.Nocatalog,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var catalogView = new CollectionView
            {
                ItemTemplate = new DataTemplate(LoadCatalogItemTemplate),
                EmptyView = emptyStack
            };
            catalogView.SetBinding(ItemsView.ItemsSourceProperty, "CatalogWithProductList");
            mainStack.Children.Add(new Frame
            {
                Margin = new Thickness(20),
                Padding = new Thickness(10),
                BackgroundColor = Color.Transparent,
                BorderColor = GetResource<Color>("PrimeryColor"),
                CornerRadius = 10,
                Content = catalogView
            });

            // Total
            var totalStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            totalStack.Children.Add(new Label
            {
                Style = GetResource<Style>("TitleLabelStyle"),
                Text = "Total:"
            });
            var totalValueLabel = new Label { Style = GetResource<Style>("TitleLabelStyle") };
            totalValueLabel.SetBinding(Label.TextProperty, "TotalValue");
            totalStack.Children.Add(totalValueLabel);
            mainStack.Children.Add(new Frame
            {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(10, 5),
                CornerRadius = 10,
                Content = totalStack
            });

            // Buttons
            var buttonStack = new StackLayout
            {
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            var skipButton = new Button
            {
                CornerRadius = 10,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HeightRequest = 75,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("LoginBtnStyle"),
                Text = "Skip"
            };
            skipButton.Clicked += SkipReasonEventHandler;
            buttonStack.Children.Add(skipButton);
            var saveButton = new Button
            {
                CornerRadius = 10,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HeightRequest = 75,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("LoginBtnStyle"),
                Text = AppResources.Save
            };
            saveButton.Clicked += SaveOrderHandler;
            buttonStack.Children.Add(saveButton);
            mainStack.Children.Add(buttonStack);

            var grid = new Grid();
            grid.Children.Add(mainStack);

            // Loading overlay
            var loadingFrame = new Frame
            {
                BackgroundColor = Color.Black,
                Opacity = 0.2
            };
            loadingFrame.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            grid.Children.Add(loadingFrame);

            var loadingIndicator = new ActivityIndicator
            {
                HeightRequest = 150,
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = GetResource<Color>("PrimeryColor")
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            grid.Children.Add(loadingIndicator);

            Content = grid;
        }

        private static Image CreateFilterIcon()
        {
            return new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                Source = new FontImageSource
                {
                    FontFamily = "FA-S",
                    Glyph = "\uF0B0",
                    Size = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Color = Color.LightGray
                }
            };
        }

        private static T GetResource<T>(string key)
        {
            // An unknown key throws, and a resource of another type fails the cast.
            return (T)Application.Current.Resources[key];
        }

        public void SkipReasonEventHandler(object sender, EventArgs e)
        {
            Order order = new Order
            {
                Note = NotesEntry.Text,
                ShiftId= LoginedData.SelectedShiftIds,
                IsDone = false
            };
            Constants.LogValues("OrderDate: " + order.Date);

            order.ClientId = (int)InfoData.ClientIDSelected;
            order.SalesmanId = user.Id;
            Navigation.PushAsync(new Pages.SkipReasonPage(order));
        }
        public async void SaveOrderHandler(object sender, EventArgs e)
        {
            Order order = new Order();
            order.Note = NotesEntry.Text;
            order.ShiftId = LoginedData.SelectedShiftIds;

            // The branch is checked before the catalogues, so a missing branch is reported first
            // and nothing is saved.
            if (BranchPicker.SelectedIndex < 0)
            {
                await DisplayAlert(Constants.MissingInformation, Constants.NoBranchSelectedMessage, "OK");
                return;
            }

            var selectedCatalog = Constants.SetCheckedCatalog(
                CollectionVM.CatalogWithProductList, 
                CollectionVM.ProductList);
            
            // A null or empty selection stops the save with an alert.
            if(selectedCatalog == null || selectedCatalog.Count == 0)
            {
                await DisplayAlert(Constants.MissingInformation, Constants.NocatalogMessage, "OK");
                return;
            }

            order.Catalogues = selectedCatalog;
            order.ClientId = InfoData.ClientIDSelected;
            order.SalesmanId = user.Id;
            // SelectedIndex is at least 0 here because of the check above.
            order.BranchId = (BranchPicker.SelectedItem as Branch).Id;

            (BranchPicker.SelectedItem as Branch).OrderDate = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");

            await CollectionVM.ExecuteAddOrder(order);
        }

        public void CalculatePrices(object sender, ValueChangedEventArgs e)
        {
            Constants.LogValues($"Value: { e.NewValue}");
            Constants.LogValues($"Slider.Value: { (sender as Slider).Value}");
        }

        private async void Quantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            if((sender as CustomEntry) != null)
            {
                if (ProductSelected != null)
                {
                    // Empty or non-numeric text keeps the previous PickedCount, but the total
                    // below is still recalculated.
                    if(!String.IsNullOrWhiteSpace(e.NewTextValue) && int.TryParse(e.NewTextValue, out int pickedCount))
                    {
                        ProductSelected.PickedCount = pickedCount;
                        ProductSelected.Catalogue.Checked = true;
                    }
                }
                TotalPrice.Text = (await CollectionVM.CalculateTotalPrice()).ToString();
            }
        }

        private void SelctedBranchHandler(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Picker pickerMainLocation = sender as Picker;
                if (pickerMainLocation.SelectedIndex != -1)
                {
                    // Every branch selection resets the order date to now, which overrides any
                    // date picked earlier.
                    DateOrder.Date = DateTime.Now;
                }
            }
        }
    }
}
