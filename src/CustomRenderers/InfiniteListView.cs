/*
 * A ListView that runs a bindable load-more command once the last item of its items source appears
 * on screen. The constructor subscribes to ItemAppearing. The handler compares the appearing item
 * with the final element of the list. It then executes the command with a null parameter, but only
 * when CanExecute(null) allows it.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace DebtCollectionApp.CustomRenderers
{
    public class InfiniteListView : ListView
    {
        public static readonly BindableProperty LoadMoreCommandProperty =
           BindableProperty.Create<InfiniteListView, ICommand>(bp => bp.LoadMoreCommand, defaultValue: null, propertyChanged: null);

        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public InfiniteListView()
        {
            ItemAppearing += InfiniteListView_ItemAppearing;
        }

        private void InfiniteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var items = ItemsSource as IList;
            // Sources that are not an IList never trigger loading. Both sides are typed as object,
            // so == compares references rather than values.
            if (items != null && e.Item == items[items.Count - 1])
            {
                if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                {
                    LoadMoreCommand.Execute(null);
                }
            }
        }
    }
}
