/*
 * Collects an account id and a date range as invariant "yyyy/MM/dd" strings, then passes them to
 * CollectionVM.StatementAccountsLoadData. Selecting a list item fills the filter entry and stores
 * its id, and the date pickers update the range. The show handler fills any unset date with today
 * before loading, or alerts when the entry is empty.
 */
using DebtCollectionApp.Models;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.Pages.TapPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatementPage : ContentPage
    {
        /// <summary>
        /// Defaults to 0 and is set only by ARPSelected; ShowDataHandler checks the entry text, not
        /// this field.
        /// </summary>
        public int arpAccount ;
        public string dateFrom;
        public string dateTo;

        public StatementPage()
        {
            InitializeComponent();
        }

        private void ARPSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The as cast yields null for a cleared selection or another item type, which the
            // check below skips.
            ArpAccountData arp = e.SelectedItem as ArpAccountData;
            if (arp  != null)
            {
                CustomerFilterEntry.Text = arp.text;
                arpAccount = arp.id;
            }
        }

        private void CustomerFilterHandler(object sender, TextChangedEventArgs e)
        {
        }

        private void ShowDataHandler(object sender, EventArgs e)
        {
            if (CustomerFilterEntry.Text != null && CustomerFilterEntry.Text != string.Empty)
            {
                // A picker never changed leaves its field null, so both unset give today to today.
                if (dateFrom == null)
                {
                    dateFrom = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                }
                if (dateTo == null)
                {
                    dateTo = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                }
                CollectionVM.StatementAccountsLoadData(arpAccount, dateFrom,  dateTo);
            }
            else
            {
                DisplayAlert("", "Please Select a Customer To Show Data", "Ok");
            }
        }

        private void DateFromHandler(object sender, DateChangedEventArgs e)
        {
            // The invariant culture keeps a fixed "/" separator.
            dateFrom = e.NewDate.Date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }
        private void DateToHandler(object sender, DateChangedEventArgs e)
        {
            dateTo = e.NewDate.Date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }
    }
}
