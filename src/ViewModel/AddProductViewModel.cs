/*
 * Backs a product search with paged results and the details of one chosen product. The term field
 * ties the two loaders together. ProductLoadDataByTerm records a new term and resets the list to
 * page 0. ProductLoadData appends further pages for that recorded term, so later calls should pass
 * increasing page numbers. The constructor loads page 0 with an empty term. ProductInfoLoadData
 * fetches one product by id into ProductInfo.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;

namespace DebtCollectionApp.ViewModel
{
    public class AddProductViewModel : BaseViewModel
    {
        ProductInfo _ProductInfo;
        public ProductInfo ProductInfo
        {
            get { return _ProductInfo; }
            set { SetProperty(ref _ProductInfo, value); }
        }

        ObservableCollection<ProductData> _ProductList;
        public ObservableCollection<ProductData> ProductList
        {
            get { return _ProductList; }
            set { SetProperty(ref _ProductList, value); }
        }
        /// <summary>
        /// Empty at first, so the constructor's request is sent with "term=" and no value.
        /// </summary>
        string term = string.Empty;
        bool _ListVisebel;
        public bool ListVisebel
        {
            get { return _ListVisebel; }
            set { SetProperty(ref _ListVisebel, value); }
        }

        public AddProductViewModel()
        {
            ProductList =  new ObservableCollection<ProductData>();
            // Async void, so the constructor returns before any items are added.
            ProductLoadData(0);
        }

        public async void ProductLoadData(int page = 0)
        {
            IsLoading = true;
            ServicessClient servicess = new ServicessClient();
            // The last search term is asked again, so later pages extend its results, e.g.
            // "term=juice&page=2".
            var result = await servicess.GetAsync<ProductModel>(AppContent.Get_FillProductsSearchable + "term=" + Uri.EscapeDataString(term) + "&page=" + page);

            if (result != null)
            {
                // Adds to the existing collection one item at a time, raising a change for each
                // item.
                foreach (var item in result.data)
                {
                    ProductList.Add(item);
                }
            }
            IsLoading = false;
        }
        /// <summary>
        /// Empties the list, then fills it with the first page of matches; later pages loaded by
        /// ProductLoadData are appended to these results.
        /// </summary>
        public async void ProductLoadDataByTerm( string term)
        {
            IsLoading = true;
            this.term = term;
            // Clearing before the request empties the visible list while waiting; if the result is
            // null it stays empty.
            ProductList.Clear();
            ServicessClient servicess = new ServicessClient();
            // Always page 0; later pages come through ProductLoadData.
            var result = await servicess.GetAsync<ProductModel>(AppContent.Get_FillProductsSearchable + "term="+Uri.EscapeDataString(term)+"&page="+0);

            if (result != null)
            {
                ProductList = new ObservableCollection<ProductData>(result.data);
            }
            IsLoading = false;
        }
        public async void ProductInfoLoadData( int Id)
        {
            IsLoading = true;
            ServicessClient servicess = new ServicessClient();
            // The id is appended without escaping, e.g. Id 42 gives "productId=42".
            var result = await servicess.GetAsync<ProductInfo>(AppContent.Get_GetProductInfo + "productId=" + Id);

            // On a null result the previously shown ProductInfo is kept.
            if (result != null)
            {
                ProductInfo= result;
            }
            IsLoading = false;
        }
    }
}
