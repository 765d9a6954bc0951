/*
 * Builds the visual template for one order line: a white, square-cornered Frame that wraps a
 * seven-column Grid. Each cell binds to a property of whatever object becomes the frame's binding
 * context, so no item data is read when the view is built. The quantity Entry and the note Editor
 * write user input back to that object, and quantity edits also go to QtyChangeHandler. Styles and
 * colors are looked up by key, first in the page's resources and then in the application's.
 */
namespace DebtCollectionApp.Pages.TapPages {
    
    
    public partial class OrderPage : global::Xamarin.Forms.ContentPage {
        
        private global::Xamarin.Forms.Frame CreateOrderItemView() {
            var frame = new global::Xamarin.Forms.Frame();
            // Places the frame in row 0 of any parent Grid it is added to.
            global::Xamarin.Forms.Grid.SetRow(frame, 0);
            frame.Margin = new global::Xamarin.Forms.Thickness(20d, 5d);
            frame.Padding = new global::Xamarin.Forms.Thickness(0d);
            frame.BackgroundColor = global::Xamarin.Forms.Color.White;
            // The cast needs the resource under this key to be a Color; a resource of another type
            // throws InvalidCastException.
            frame.BorderColor = (global::Xamarin.Forms.Color)GetStaticResource("NamePopertyColor");
            frame.CornerRadius = 0f;
            frame.Style = (global::Xamarin.Forms.Style)GetStaticResource("FrameStyle");
            
            var grid = new global::Xamarin.Forms.Grid {
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            // The first two columns are fixed at 180 and 75 units, and the five star columns share
            // what is left equally. For example, a 630-unit-wide grid leaves 630 - 255 = 375, so
            // each star column gets 75.
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(180d) });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(75d) });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
            
            var name = CreateValueLabel(0, "Name");
            // The name's text color comes from the item's textColor, so each row can color its own
            // name.
            name.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, new global::Xamarin.Forms.Binding("textColor"));
            grid.Children.Add(name);
            
            var entryQty = new global::Xamarin.Forms.Entry {
                FontSize = 14d,
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
                Keyboard = global::Xamarin.Forms.Keyboard.Numeric,
                MaxLength = 4,
                Style = (global::Xamarin.Forms.Style)GetStaticResource("EntryStyle"),
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
                WidthRequest = 75d
            };
            global::Xamarin.Forms.Grid.SetColumn(entryQty, 1);
            // ClassId carries the item's Id on the Entry itself, which TextChanged passes to its
            // handler as sender.
            entryQty.SetBinding(global::Xamarin.Forms.Element.ClassIdProperty, new global::Xamarin.Forms.Binding("Id"));
            // Entry.Text binds TwoWay by default, so typed digits are written back to qty.
            // MaxLength caps input at four characters.
            entryQty.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("qty"));
            // Subscribing before any binding context exists means the handler also runs when a
            // context is later assigned and Text changes from empty to the item's qty.
            entryQty.TextChanged += QtyChangeHandler;
            grid.Children.Add(entryQty);
            
            // Columns 2 to 5 are read-only labels. The property paths are used exactly as spelled.
            grid.Children.Add(CreateValueLabel(2, "bouns"));
            grid.Children.Add(CreateValueLabel(3, "price"));
            grid.Children.Add(CreateValueLabel(4, "tax"));
            grid.Children.Add(CreateValueLabel(5, "TotalValueString"));
            
            // With AutoSize set to TextChanges, the editor grows taller as the note wraps, which
            // also makes the row taller.
            var enTotal = new global::Xamarin.Forms.Editor {
                FontSize = 14d,
                AutoSize = global::Xamarin.Forms.EditorAutoSizeOption.TextChanges,
                WidthRequest = 75d,
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Keyboard = global::Xamarin.Forms.Keyboard.Default,
                Style = (global::Xamarin.Forms.Style)GetStaticResource("EntryStyle"),
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
            };
            global::Xamarin.Forms.Grid.SetColumn(enTotal, 6);
            // Editor.Text binds TwoWay by default, so note edits go back to orderNote.
            enTotal.SetBinding(global::Xamarin.Forms.Editor.TextProperty, new global::Xamarin.Forms.Binding("orderNote"));
            grid.Children.Add(enTotal);
            
            frame.Content = grid;
            return frame;
        }
        
        /// <summary>
        /// Builds a centered, styled label placed in the given column, with its text bound to the
        /// given property path on the row's binding context.
        /// </summary>
        private global::Xamarin.Forms.Label CreateValueLabel(int column, string path) {
            var label = new global::Xamarin.Forms.Label {
                FontSize = 14d,
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
                Style = (global::Xamarin.Forms.Style)GetStaticResource("ValuePropertyLabel"),
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center
            };
            global::Xamarin.Forms.Grid.SetColumn(label, column);
            label.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding(path));
            return label;
        }
        
        /// <summary>
        /// Page-level resources take precedence over application ones. A key absent from both makes
        /// the application dictionary's indexer throw KeyNotFoundException.
        /// </summary>
        private object GetStaticResource(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return global::Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
