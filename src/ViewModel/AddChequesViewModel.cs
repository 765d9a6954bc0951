/*
 * Holds the bank list for the cheque entry screen, along with image and file fields that other
 * code fills in. The constructor starts the bank request, but BankLoadData is async void, so
 * construction ends before the data arrives. IsLoading is true for the duration of the request.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Plugin.FilePicker.Abstractions;

namespace DebtCollectionApp.ViewModel
{
    public class AddChequesViewModel : BaseViewModel
    {
        public ImageUpLoad imageUpLoad { get; set; } = new ImageUpLoad();

        public FileData file;
        public string filePath;


        ObservableCollection<BankData> _BankList;
        public ObservableCollection<BankData> BankList
        {
            get { return _BankList; }
            set { SetProperty(ref _BankList, value); }
        }

        public AddChequesViewModel()
        {
            BankList = new ObservableCollection<BankData>();
            BankLoadData();
        }
        public async void BankLoadData()
        {
            IsLoading = true;
            ServicessClient servicess = new ServicessClient();
            BankModel result = await servicess.GetAsync<BankModel>(AppContent.Get_FillBankData);

            if (result != null)
            {
                // Replaces the whole collection, so bindings see one property change; if the
                // result was null, the empty list from the constructor stays.
                BankList = new ObservableCollection<BankData>(result.data);
            }
            IsLoading = false;
        }
    }
}
