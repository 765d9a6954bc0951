using System;
using System.Linq;
using DebtCollectionApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : FlyoutPage
    {
        public MenuPage()
        {
            InitializeComponent();
            Master.listView.SelectionChanged += MenuItemHandler;
        }

        /// <summary>
        /// New Visit (no TargetType) shows a fresh visit screen; every other item is pushed on the
        /// app's page stack. The selection is cleared so the same item opens again.
        /// </summary>
        async void MenuItemHandler(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.CurrentSelection.FirstOrDefault() is MasterMenuitemsModel item)) return;
            IsPresented = false;
            Master.listView.SelectedItem = null;
            if (item.TargetType == null)
                Detail = new MainPage();
            else
                await Application.Current.MainPage.Navigation.PushAsync((Page)Activator.CreateInstance(item.TargetType));
        }
    }
}
