/*
 * Finds a Bluetooth LE printer through Shiny's BLE manager, connects to it and writes a text
 * receipt to it. When a printer name is stored under "defaultPrinter" in the application
 * properties, the constructor looks for a peripheral with exactly that name, first among connected
 * devices and then in a fresh scan, and connects to it by itself. Without a stored name it asks
 * for Bluetooth access, which leads on to powering the adapter and listing named devices for the
 * user to pick. Connecting waits for a characteristic that can write but not read or notify, keeps
 * it, and sends whatever TextToPrint holds at that moment, so SetRecipt should run before a
 * connection completes. After a write attempt, the collection page is taken off the navigation
 * stack and the status page is reset.
 */
using DebtCollectionApp.Resources;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using Rg.Plugins.Popup.Services;
using Shiny;
using Shiny.BluetoothLE;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    public class PrinterViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once from Shiny's container when the view model is created; every scan,
        /// connection query and access request below goes through it.
        /// </summary>
        private IBleManager _centralManager = ShinyHost.Resolve<IBleManager>();
        private IPeripheral _peripheral;
        /// <summary>
        /// _scanDisposable holds the running scan subscription, and disposing it ends that scan;
        /// _connectedDisposable holds a one-shot query of connected peripherals that disposes
        /// itself from inside its own callback after the first list arrives.
        /// </summary>
        private IDisposable _scanDisposable, _connectedDisposable;
        private bool _IsScanning;
        public bool IsScanning { get =>  this._IsScanning; set => SetProperty(ref this._IsScanning, value); }

        public ICommand GetDeviceListCommand { get; set; }
        ICommand SetAdapterCommand { get; set; }
        ICommand CheckPermissionsCommand { get; set; }
        public ICommand NextCommand { get; private set; }
        private IPeripheral _selectedPeripheral;
        /// <summary>
        /// Picking a device starts a connection and then sets the selection back to null, so the
        /// same device can be tapped again; the null check keeps that reset from starting a second
        /// connection.
        /// </summary>
        public IPeripheral SelectedPeripheral
        {
            get => this._selectedPeripheral;
            set
            {
                SetProperty(ref this._selectedPeripheral, value);
                if (this._selectedPeripheral != null)
                {
                    this.OnSelectedPeripheral(this._selectedPeripheral);
                }
            }
        }
        public ObservableCollection<IPeripheral> Peripherals { get; set; } = new ObservableCollection<IPeripheral>();
        /// <summary>
        /// Watches the discovered characteristics of the peripheral being connected and is disposed
        /// once a write-only one is found.
        /// </summary>
        IDisposable perifDisposable;
        /// <summary>
        /// The characteristic PrintText writes to; while it is null, PrintText returns without
        /// writing.
        /// </summary>
        IGattCharacteristic savedCharacteristic;

        public PrinterViewModel()
        {
            PrintCommand = new Command(PrintText);
            ConnectDeviceCommand = new Command<IPeripheral>(ConnectPrinter);
            NextCommand = new Command(NextHandler);
            try
            {
                // The stored printer name picks the path: if present, reconnect on its own; if
                // absent, the manual pick flow.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("defaultPrinter"))
                {
                    var guidName = Application.Current.Properties["defaultPrinter"].ToString();
                    // Devices that are already connected are checked first, since a printer that
                    // stays connected may not turn up in a scan.
                    this._connectedDisposable = this._centralManager.GetConnectedPeripherals().Subscribe(scanResult =>
                    {
                        scanResult.ToList().ForEach(item =>
                        {
                            if (!string.IsNullOrEmpty(item.Name) && item.Name == guidName)
                            {
                                Peripherals.Add(item);
                                _centralManager.StopScan();
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ConnectDeviceCommand.Execute(item);
                                    SelectedPeripheral = null;
                                });
                                this._scanDisposable?.Dispose();
                                IsScanning = this._centralManager.IsScanning;
                            }

                        });
                        this._connectedDisposable?.Dispose();
                    });

                    // A scan that is still running is stopped so that the check below, which needs
                    // IsScanning to be false, can start a new one.
                    if (this._centralManager.IsScanning)
                    {
                        this._centralManager.StopScan();
                    }

                    if (this._centralManager.Status == AccessState.Available && !this._centralManager.IsScanning)
                    {
                        // Only a found device with the saved printer's name is connected to.
                        this._scanDisposable = this._centralManager
                            .ScanForUniquePeripherals()
                            .Subscribe(scanResult =>
                            {
                                if (!string.IsNullOrEmpty(scanResult.Name) && scanResult.Name == guidName) //filtering out devices w/ no known name
                                    if (!Peripherals.Contains(scanResult))
                                    {
                                        Peripherals.Add(scanResult);                                  
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ConnectDeviceCommand.Execute(scanResult);
                                            this._peripheral = scanResult;
                                            SelectedPeripheral = null;
                                        });
                                    }
                            });
                    }
                }
                else
                {
                    // These commands are created only on the manual path; when a printer name is
                    // stored, GetDeviceListCommand stays null.
                    GetDeviceListCommand = new Command(GetDeviceList);
                    SetAdapterCommand = new Command(async () => await SetAdapter());
                    CheckPermissionsCommand = new Command(async () => await CheckPermissions());
                    // Starts the chain CheckPermissions, then SetAdapter, then
                    // GetConnectedDevices.
                    CheckPermissionsCommand.Execute(null);
                }                             
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Leaves the printer flow without printing, with the same navigation steps that follow a
        /// write attempt, run on the main thread because they touch navigation.
        /// </summary>
        private void NextHandler()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Application.Current.MainPage.Navigation.RemovePagefromStack("CollectionPage");
                InfoData.StatusPage = StatusPage.None;
            });
        }

        /// <summary>
        /// Builds the receipt text only; nothing is sent here. Null cash or cheque totals count as
        /// zero, so cash 50 with cheques null prints Cash 50 and Total 50.
        /// </summary>
        public async void SetRecipt(Models.OnlineCollectionMasterModel MasterCollection, ObservableCollection<Models.OnlineCollectionChequesModel> addChequesList, decimal? cash, decimal? cheques)
        {
            TextToPrint = "\n                                \n";
            TextToPrint = "\n                                \n";
            TextToPrint = TextToPrint + "         " + InfoData.ClientNameSelected + "        ";
            TextToPrint += AddKeyRecipt("ReceiptNo", MasterCollection.ManualReceiptNo);
            TextToPrint += AddKeyRecipt("Cash Amount", MasterCollection.CashAmount.ToString("0.00"));
            TextToPrint += AddKeyRecipt("Notes", MasterCollection.Receiptnotes);
            // The cheque heading appears only when there is at least one cheque, and each cheque
            // block ends with a dashed separator line.
            if (addChequesList.Count > 0)
            {
                TextToPrint += "\n                                \n";
                TextToPrint += "\n                                \n";
                TextToPrint = TextToPrint + "         " + AppResources.ChequesFream + "        ";
            }            

            foreach (var item in addChequesList)
            {
                TextToPrint += AddKeyRecipt("No.", item.ChequeNo);
                TextToPrint += AddKeyRecipt("DueDate", item.ChequeDueDate.ToString());
                TextToPrint += AddKeyRecipt("Amount", item.ChequeAmount.ToString());
                TextToPrint += AddKeyRecipt("Bank", item.BankData);
                TextToPrint += "\n        ---------        \n";
            }

            TextToPrint += AddKeyRecipt("Total Of Cheque", cheques.GetValueOrDefault().ToString());
            TextToPrint += AddKeyRecipt("Cash", cash.GetValueOrDefault().ToString());
            TextToPrint += AddKeyRecipt("Total", (cash.GetValueOrDefault() + cheques.GetValueOrDefault()).ToString());
            TextToPrint += "\n                                \n";
        }

        /// <summary>
        /// Each pair goes on its own line with a fixed 20-space gap, so AddKeyRecipt("Cash", "10")
        /// gives a newline, "Cash", 20 spaces, "10" and a newline; values do not line up in
        /// columns.
        /// </summary>
        private string AddKeyRecipt(string AddKey, string AddValu)
        {
            return $"\n{AddKey}                    {AddValu}\n";
        }

        async Task CheckPermissions()
        {
            // A Denied answer sends the user to the system settings; any other state goes on to
            // the adapter check.
            var status = await this._centralManager.RequestAccess().GetAwaiter();

            if (status == AccessState.Denied) //RequestAccess will only return denied/granted if the user touches OK the first time then you must request in OS settings
            {
                await Application.Current.MainPage.DisplayAlert("Permissions", "You need to have your bluetooth ON to use this app", "Ok");
                AppInfo.ShowSettingsUI();
            }
            else
            {
                this.SetAdapterCommand.Execute(null);
            }
        }



        async Task SetAdapter()
        {
            // poweredOn is read before any attempt to turn the adapter on, so devices are listed
            // only when the adapter was available from the start; after a successful power-on
            // nothing is listed in this call.
            var poweredOn = this._centralManager.Status == AccessState.Available;

            try
            {
                if (!poweredOn && !this._centralManager.TrySetAdapterState(true))
                {
                    await Application.Current.MainPage.DisplayAlert("Cannot change bluetooth adapter state", "", "Ok");
                }
            }
            catch (Exception e)
            {
            }
            if (poweredOn)
                GetConnectedDevices();
        }

        private void GetConnectedDevices()
        {
            try
            {
                // Adds each named connected peripheral once, disposes the query after its first
                // emission, and then stops any running scan.
                this._connectedDisposable = this._centralManager.GetConnectedPeripherals().Subscribe(scanResult =>
                {
                    scanResult.ToList().ForEach(item =>
                    {
                        if (!string.IsNullOrEmpty(item.Name)) //filtering out devices w/ no known name
                            if (Peripherals.Where(x => x == item).FirstOrDefault() == null)
                            {
                                Peripherals.Add(item);
                            }

                    });
                    this._connectedDisposable?.Dispose();
                });

                if (this._centralManager.IsScanning)
                {
                    this._centralManager.StopScan();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Keeps the picked peripheral and connects to it on the main thread, then ends the scan
        /// subscription and refreshes IsScanning.
        /// </summary>
        private void OnSelectedPeripheral(IPeripheral peripheral)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    this._peripheral = peripheral;                   
                    ConnectDeviceCommand.Execute(peripheral);
                    SelectedPeripheral = null;
                });
                this._scanDisposable?.Dispose();
                IsScanning = this._centralManager.IsScanning;
            }
            catch(Exception e)
            {
            }
        }

        /// <summary>
        /// Works as a toggle: while a scan runs it disposes the subscription, which ends the scan;
        /// otherwise it starts one if the adapter is available. IsScanning is read back afterwards
        /// so the view follows the real state.
        /// </summary>
        async void GetDeviceList()
        {
            try
            {
                if (this._centralManager.IsScanning)
                {
                    this._scanDisposable?.Dispose();
                }
                else if (this._centralManager.Status == AccessState.Available && !this._centralManager.IsScanning)
                {
                    this._scanDisposable = this._centralManager
                        .ScanForUniquePeripherals()
                        .Subscribe(scanResult =>
                        {
                            if (!string.IsNullOrEmpty(scanResult.Name)) //filtering out devices w/ no known name
                                if (!Peripherals.Contains(scanResult) && Peripherals.Where(x => x == scanResult).FirstOrDefault() == null)
                                {
                                    Peripherals.Add(scanResult);
                                }
                        });
                }
                this.IsScanning = this._centralManager.IsScanning;
            }
            catch (Exception e)
            {
            }
        }

        private void ConnectPrinter(IPeripheral selectedPeripheral)
        {
            try
            {
                // Connect is called only when the device is not connected yet, but characteristic
                // discovery is watched in both cases, so an already-connected printer still gets a
                // writable characteristic.
                if (!selectedPeripheral.IsConnected())
                {
                    selectedPeripheral.Connect();
                }

                perifDisposable = selectedPeripheral.WhenAnyCharacteristicDiscovered().Subscribe(characteristic =>
                {
                    // A write-only characteristic is taken as the printer's data channel; the
                    // first match is kept and the subscription disposed so later matches cannot
                    // replace it, and printing starts at once.
                    if (characteristic.CanWrite() && !characteristic.CanRead() && !characteristic.CanNotify())
                    {
                        IsReadyToPrint = true;
                        savedCharacteristic = characteristic;
                        perifDisposable?.Dispose();
                        PrintText();
                    }
                });
            }
            catch (Exception)
            {
                // The printer screen stays, so another device can be picked or Next taken.
                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert("Error", "Unable to print", "Ok"));
            }
        }

        /// <summary>
        /// Writes TextToPrint plus a trailing newline as UTF-8 bytes to the saved characteristic.
        /// </summary>
        async void PrintText()
        {
           
            try
            {
               
                var characteristic = this.savedCharacteristic;
                if (characteristic == null)
                    return;
                characteristic.Write(Encoding.UTF8.GetBytes(this.TextToPrint + "\n"), true)
                    .Subscribe(result =>
                    {
                        // Success and failure both end in ShowMessage, which leaves the collection
                        // flow in the same way.
                        ShowMessage("Yayy", "Data Printed");
                    }, exception =>
                    {
                        ShowMessage("Error", "Unable to print");
                    });
            }
            catch (Exception e)
            { 
                Application.Current.MainPage.Navigation.RemovePagefromStack("CollectionPage");
                InfoData.StatusPage = StatusPage.None;
            }
        }
       

        /// <summary>
        /// On the main thread, removes the page named "CollectionPage" from the navigation stack
        /// and sets the status page back to None, the same steps NextHandler takes.
        /// </summary>
        void ShowMessage(string title, string message)
        {
            Device.BeginInvokeOnMainThread(async () => {
                Application.Current.MainPage.Navigation.RemovePagefromStack("CollectionPage");
                InfoData.StatusPage = StatusPage.None;
            });
        }

        public string TextToPrint { get; set; }
        /// <summary>
        /// Set to true when a write-only characteristic is found; it is a plain property and raises
        /// no change notification.
        /// </summary>
        public bool IsReadyToPrint { get; set; }
        public ICommand PrintCommand { get; set; }
        public ICommand ConnectDeviceCommand { get; set; }
    }
}
