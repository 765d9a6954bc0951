/*
 * Builds the list row that shows one cheque on the collection page, entirely in code. The
 * DataTemplate calls CreateChequeItemView for each row, which wraps a single-row grid in a rounded
 * frame. Four labels bound by path to the row's cheque fill grid columns 0 to 3, and each of those
 * columns also gets a thin separator.
 */
using Xamarin.Forms;

namespace DebtCollectionApp.Pages.TapPages
{
    public partial class CollectionPage : ContentPage
    {
        // Row template of a cheque: number, due date, amount and bank, split by gray separators
        private DataTemplate ChequeItemTemplate => new DataTemplate(CreateChequeItemView);

        /// <summary>
        /// The template calls this once for every row it creates, so each row gets its own frame,
        /// grid and controls, and their bindings resolve against that row's BindingContext.
        /// </summary>
        private Xamarin.Forms.View CreateChequeItemView()
        {
            var frame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                BorderColor = Color.Gray,
                CornerRadius = 10f
            };
            // Properties set directly above take precedence over the same setters in FrameStyle,
            // which is looked up from resources at runtime.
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

            // Adds one separator per label column. EndAndExpand with a 2-unit width pins each
            // separator to the right edge of its column, so the last column also ends with a line.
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
            // The path is resolved against the row's BindingContext; for example, "ChequeAmount"
            // reads that property of the cheque shown in the row.
            label.SetBinding(Label.TextProperty, bindingPath);
            // This color and the vertical alignment are local values, so they override any
            // matching setter in DesciptionLabelStyle.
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
