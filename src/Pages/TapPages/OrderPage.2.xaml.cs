/*
 * Builds the order page's controls in code, with a new CollectionViewModel as binding context that
 * supplies the branches, catalogs, total and loading flag, and wires the picker, list and button
 * events to handlers.
 */
using DebtCollectionApp.CustomRenderers;
using DebtCollectionApp.Resources;
using DebtCollectionApp.Services;
using DebtCollectionApp.ViewModel;
using System;
using Xamarin.Forms;

namespace DebtCollectionApp.Pages.TapPages
{
    public partial class OrderPage : ContentPage
    {
        private CollectionViewModel CollectionVM;
        private DatePicker DateOrder;
        private Label CustomerFilterEntry;
        private CustomEntry NotesEntry;
        private Picker BranchPicker;

        /// <summary>
        /// Grid children added later draw on top, so the loading frame and indicator cover
        /// mainStack while IsLoading is true.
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
                ItemTemplate = new DataTemplate(() => new ExpanderCell(new[] { AppResources.Product, AppResources.Qty, AppResources.Bouns, AppResources.Price, AppResources.Tax, AppResources.Total, AppResources.Notes }, CreateOrderItemView)),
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

            // Product lines added through Add Product
            var productsList = new CollectionView
            {
                Margin = new Thickness(20, 0),
                SelectionMode = SelectionMode.Single,
                ItemsSource = onlineOrderProductsList,
                ItemTemplate = new DataTemplate(() => new Grid
                {
                    Children = { CreateValueLabel(0, "ProductName"), CreateValueLabel(1, "Qty"), CreateValueLabel(2, "Price"), CreateValueLabel(3, "TotalPrice") }
                })
            };
            productsList.SelectionChanged += SelctedItemHandler;
            var addProductButton = new Button
            {
                BackgroundColor = Color.Transparent,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FA-S",
                    Glyph = "\uF067",
                    Size = 32,
                    Color = GetResource<Color>("WhiteColor")
                }
            };
            addProductButton.Clicked += AddNewProductHandler;
            mainStack.Children.Add(new Grid
            {
                Children = {
                    productsList,
                    new Frame
                    {
                        Margin = new Thickness(20, 0),
                        Padding = new Thickness(0),
                        BackgroundColor = GetResource<Color>("PrimeryColor"),
                        CornerRadius = 150,
                        HeightRequest = 90,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.End,
                        Content = addProductButton
                    }
                }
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
            // Throws if the key is missing or its value is not a T.
            return (T)Application.Current.Resources[key];
        }
    }
}
