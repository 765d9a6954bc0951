namespace DebtCollectionApp.Pages.TapPages {
    using Xamarin.Forms;

    public partial class PhoneOrdersPage : ContentPage {
        private object FindResource(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private View CreateOrderItemView() {
            var frame = new Frame {
                Margin = new Thickness(20, 5),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                BorderColor = (Color)FindResource("NamePopertyColor"),
                CornerRadius = 0f,
                Style = (Style)FindResource("FrameStyle")
            };
            Grid.SetRow(frame, 0);

            var grid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var nameLabel = CreateValueLabel("Name");
            nameLabel.SetBinding(Label.TextColorProperty, new Binding("textColor"));
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var qtyEntry = new Entry {
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                MaxLength = 4,
                Style = (Style)FindResource("EntryStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 75d
            };
            Grid.SetColumn(qtyEntry, 1);
            qtyEntry.SetBinding(Element.ClassIdProperty, new Binding("Id"));
            qtyEntry.SetBinding(Entry.TextProperty, new Binding("qty"));
            qtyEntry.TextChanged += QtyChangeHandler;
            grid.Children.Add(qtyEntry);

            var bonusLabel = CreateValueLabel("bouns");
            Grid.SetColumn(bonusLabel, 2);
            grid.Children.Add(bonusLabel);

            var priceLabel = CreateValueLabel("price");
            Grid.SetColumn(priceLabel, 3);
            grid.Children.Add(priceLabel);

            var taxLabel = CreateValueLabel("tax");
            Grid.SetColumn(taxLabel, 4);
            grid.Children.Add(taxLabel);

            var totalLabel = CreateValueLabel("TotalValueString");
            Grid.SetColumn(totalLabel, 5);
            grid.Children.Add(totalLabel);

            frame.Content = grid;
            return frame;
        }

        private Label CreateValueLabel(string textPath) {
            var label = new Label {
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("ValuePropertyLabel"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(textPath));
            return label;
        }
    }
}
