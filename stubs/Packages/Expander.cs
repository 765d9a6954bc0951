// Stand-in for Xamarin.Forms' Expander, which Xamarin.Forms 5 no longer ships and whose toolkit
// isn't served: a header that toggles IsExpanded when tapped, and content shown only when expanded.
namespace Xamarin.Forms
{
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).UpdateContent());

        View _header, _content;

        public Expander()
        {
            Spacing = 0;
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public View Header
        {
            get => _header;
            set
            {
                if (_header != null) Children.Remove(_header);
                _header = value;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
                _header.GestureRecognizers.Add(tap);
                Children.Insert(0, _header);
            }
        }

        public View Content
        {
            get => _content;
            set
            {
                if (_content != null) Children.Remove(_content);
                _content = value;
                Children.Add(_content);
                UpdateContent();
            }
        }

        /// <summary>
        /// Content only toggles IsVisible here, without the animation of Xamarin.Forms' Expander,
        /// and Header and Content are plain properties, not bindable ones as in that class.
        /// </summary>
        void UpdateContent()
        {
            if (_content != null) _content.IsVisible = IsExpanded;
        }
    }
}
