/*
 * Builds a collapsible group view in code: a rounded header frame shows the bound KeyName with an
 * arrow, and below it sit a strip of column titles and a CollectionView of lines. Every part binds
 * against the inherited BindingContext through HeaderColor, KeyName, HeightCount and ResultToView.
 * The header's colours and arrow react to the enclosing Expander through DataTriggers, whose
 * bindings come from CreateExpandedBinding. Colours and styles are looked up by key through
 * GetResource, so those keys must resolve before the constructor runs.
 */
using System;
using DebtCollectionApp.Resources;
using Xamarin.Forms;

namespace DebtCollectionApp.Services
{
    /// <summary>
    /// One catalog group of the order screens: an expander whose header shows the group and whose
    /// content lists its lines under the given column titles, each line built by the page.
    /// </summary>
    public class ExpanderCell : ContentView
    {
        /// <summary>
        /// columnTitles sets the number of columns, and a null array throws at its Length. The
        /// DataTemplate calls loadOrderLineTemplate for every line view it creates, so the delegate
        /// must return a new View on each call rather than a shared instance.
        /// </summary>
        public ExpanderCell(string[] columnTitles, Func<Xamarin.Forms.View> loadOrderLineTemplate)
        {
            // Expander header: order title with an arrow that flips when expanded
            var headerFrame = new Frame
            {
                Margin = new Thickness(20, 10),
                Padding = new Thickness(10)
            };
            // The bound HeaderColor is the collapsed background. The trigger below replaces it
            // while expanded, and the bound value comes back when the Expander collapses.
            headerFrame.SetBinding(VisualElement.BackgroundColorProperty, "HeaderColor");
            headerFrame.CornerRadius = 10f;

            var headerTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = CreateExpandedBinding(),
                Value = "True"
            };
            // The setter value stays an uncast object, so any resource type is accepted here,
            // unlike the casts used for the other resources.
            headerTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetResource("PrimeryColor") });
            headerFrame.Triggers.Add(headerTrigger);

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)GetResource("TitleLabelStyle")
            };
            titleLabel.SetBinding(Label.TextProperty, "KeyName");

            var titleTrigger = new DataTrigger(typeof(Label))
            {
                Binding = CreateExpandedBinding(),
                Value = "True"
            };
            titleTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("WhiteColor") });
            titleLabel.Triggers.Add(titleTrigger);

            var arrowImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Source = CreateArrowIcon("\uF063")
            };

            var arrowTrigger = new DataTrigger(typeof(Image))
            {
                Binding = CreateExpandedBinding(),
                Value = "True"
            };
            arrowTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = CreateArrowIcon("\uF062") });
            arrowImage.Triggers.Add(arrowTrigger);

            var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            headerLayout.Children.Add(titleLabel);
            headerLayout.Children.Add(arrowImage);
            headerFrame.Content = headerLayout;

            // Column titles of the order lines table
            var columnsGrid = new Grid
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The first column is a fixed 180 wide for the product name. The star columns that
            // follow share the remaining width equally, one column for each title.
            columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
            // The loop starts at 1 because the fixed column already serves the first title. With
            // three titles the grid gets 180 plus two star columns. With an empty array it keeps
            // only the fixed column, and the label and divider loops add nothing.
            for (int i = 1; i < columnTitles.Length; i++)
            {
                columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            for (int column = 0; column < columnTitles.Length; column++)
            {
                var columnLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = (Style)GetResource("NamePropertyLabel"),
                    Text = columnTitles[column],
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(columnLabel, column);
                columnsGrid.Children.Add(columnLabel);
            }

            // Each divider is aligned to the right edge of its column, so every column, including
            // the last, ends with a 2-wide line in the primary colour.
            for (int column = 0; column < columnTitles.Length; column++)
            {
                var divider = new BoxView
                {
                    BackgroundColor = (Color)GetResource("PrimeryColor"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 2
                };
                Grid.SetColumn(divider, column);
                columnsGrid.Children.Add(divider);
            }

            var columnsInnerLayout = new StackLayout();
            columnsInnerLayout.Children.Add(columnsGrid);

            var columnsOuterLayout = new StackLayout();
            columnsOuterLayout.Children.Add(columnsInnerLayout);

            var tableHeaderFrame = new Frame
            {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                BorderColor = (Color)GetResource("PrimeryColor"),
                CornerRadius = 0f,
                Style = (Style)GetResource("FrameStyle"),
                Content = columnsOuterLayout
            };
            // Rows are assigned before both children are added to contentGrid: row 0 is the fixed
            // 35-high title strip and row 1 holds the auto-sized lines.
            Grid.SetRow(tableHeaderFrame, 0);

            // Order lines
            var linesView = new CollectionView { Margin = new Thickness(20, 0) };
            Grid.SetRow(linesView, 1);
            // The list's height comes from the bound HeightCount rather than from its items, so
            // only as much of the list shows as that value allows.
            linesView.SetBinding(VisualElement.HeightRequestProperty, "HeightCount");
            linesView.SetBinding(ItemsView.ItemsSourceProperty, "ResultToView");
            linesView.ItemTemplate = new DataTemplate(loadOrderLineTemplate);

            var emptyLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.NoItem,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var emptyLayout = new StackLayout();
            emptyLayout.Children.Add(emptyLabel);
            // Shown in place of the rows when ResultToView is null or has no items.
            linesView.EmptyView = emptyLayout;

            var contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.Children.Add(tableHeaderFrame);
            contentGrid.Children.Add(linesView);

            var contentLayout = new StackLayout();
            contentLayout.Children.Add(contentGrid);

            var expander = new Expander
            {
                Header = headerFrame,
                Content = contentLayout
            };

            Content = expander;
        }

        /// <summary>
        /// Each trigger gets its own binding. FindAncestor walks up from the element that holds the
        /// trigger to the Expander built at the end of the constructor, so the triggers respond
        /// only once the header sits inside that Expander.
        /// </summary>
        private static Binding CreateExpandedBinding()
        {
            return new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander)));
        }

        private static FontImageSource CreateArrowIcon(string glyph)
        {
            return new FontImageSource
            {
                FontFamily = "FA-S",
                Glyph = glyph,
                Size = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Color = Color.LightGray
            };
        }

        /// <summary>
        /// A key found in this view's own resources wins. Otherwise the application dictionary is
        /// read, and its indexer throws when the key is missing there too. Callers cast the result,
        /// so a resource of another type fails at the cast.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
