/*
 * Holds a catalog group's product records next to the observable rows that a bound list shows,
 * with one row view model per shown line. Each row raises PropertyChanged when its quantity,
 * bonus, total or note actually changes, so values typed into a row and totals set from code both
 * reach the screen. Setting totalrow also announces TotalValueString, the only derived row
 * property.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DebtCollectionApp.Models
{
    /// <summary>
    /// One catalog group of a branch: _data as the server sends it, ResultToView the lines shown.
    /// </summary>
    public class CatalogWithProductModel
    {
        public string KeyName { get; set; }
        public List<CatalogProductData> _data { get; set; }
        public string HeaderColor { get; set; }
        public ObservableCollection<ProductResultToViewModel> ResultToView { get; set; }
        /// <summary>
        /// Allows 60 units per shown row: 3 rows give 180, and a null list gives 0.
        /// </summary>
        public double HeightCount => (ResultToView?.Count ?? 0) * 60;
    }

    public class CatalogProductData
    {
        public int Id { get; set; }
        public string PRODUCT_NAME_E { get; set; }
        public string PRODUCT_NAME_A { get; set; }
        public int Height { get; set; }
        public bool TAXABLE { get; set; }
        public decimal? TAX_PERC { get; set; }
        public decimal? SELLING_PRICE { get; set; }
        public decimal? MinorPrice { get; set; }
    }

    public class ProductResultToViewModel : INotifyPropertyChanged
    {
        decimal _qty, _bouns, _totalrow;
        string _orderNote;

        public int Id { get; set; }
        public string Name { get; set; }
        public string textColor { get; set; }
        public decimal price { get; set; }
        public decimal tax { get; set; }
        public decimal qty { get => _qty; set => Set(ref _qty, value); }
        public decimal bouns { get => _bouns; set => Set(ref _bouns, value); }
        public decimal totalrow
        {
            get => _totalrow;
            // TotalValueString is announced on every set, even an unchanged one, because this call
            // sits outside Set's equality check.
            set { Set(ref _totalrow, value); OnPropertyChanged(nameof(TotalValueString)); }
        }
        /// <summary>
        /// Three decimals in the current culture: 12.5 gives 12.500, or 12,500 where a comma
        /// separates decimals.
        /// </summary>
        public string TotalValueString => totalrow.ToString("0.000");
        public string orderNote { get => _orderNote; set => Set(ref _orderNote, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
