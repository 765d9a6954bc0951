// Stand-in for Shiny and Shiny.BluetoothLE: the app's startup, its service container and the
// phone's Bluetooth adapter with one receipt printer in range. The printer's write-only
// characteristic appends what is written to DEBTCOLLECTION_PRINTER_OUT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Shiny.BluetoothLE;

namespace Shiny
{
    public enum AccessState { Unknown, NotSupported, NotSetup, Disabled, Restricted, Denied, Available }

    public abstract class ShinyStartup
    {
        public virtual void ConfigureServices(IServiceCollection services) { }
    }

    public static class ShinyHost
    {
        static IServiceProvider _services;

        public static void Init(ShinyStartup startup)
        {
            var services = new ServiceCollection();
            startup.ConfigureServices(services);
            _services = services.BuildServiceProvider();
        }

        public static T Resolve<T>() => _services.GetService<T>();
    }

    public static class ServiceCollectionExtensions
    {
        public static void UseBleClient(this IServiceCollection services) => services.AddSingleton<IBleManager, BleManager>();
    }

    static class DeviceEvents
    {
        /// <summary>
        /// Radio events arrive after the caller has subscribed, on the caller's main loop when it
        /// has one.
        /// </summary>
        public static IObservable<T> Later<T>(params T[] items)
        {
            var context = SynchronizationContext.Current;
            IScheduler scheduler = context == null ? (IScheduler)TaskPoolScheduler.Default : new SynchronizationContextScheduler(context, true);
            return items.ToObservable(scheduler);
        }
    }
}

namespace Shiny.BluetoothLE
{
    public enum ConnectionState { Disconnected, Connecting, Connected }

    [Flags]
    public enum CharacteristicProperties { Read = 2, WriteWithoutResponse = 4, Write = 8, Notify = 16 }

    public interface IBleManager
    {
        AccessState Status { get; }
        bool IsScanning { get; }
        IObservable<AccessState> RequestAccess();
        IObservable<IPeripheral> ScanForUniquePeripherals();
        IObservable<IEnumerable<IPeripheral>> GetConnectedPeripherals();
        void StopScan();
    }

    public interface IPeripheral
    {
        string Name { get; }
        ConnectionState Status { get; }
        void Connect();
        IObservable<IGattCharacteristic> WhenAnyCharacteristicDiscovered();
    }

    public interface IGattCharacteristic
    {
        CharacteristicProperties Properties { get; }
        IObservable<byte[]> Write(byte[] value, bool withResponse = true);
    }

    public static class BleExtensions
    {
        /// <summary>
        /// The enable argument is ignored and nothing is switched; the result only reports whether
        /// Status is Available. Shiny on Android tries to turn the adapter on or off.
        /// </summary>
        public static bool TrySetAdapterState(this IBleManager manager, bool enable) => manager.Status == AccessState.Available;
        public static bool IsConnected(this IPeripheral peripheral) => peripheral.Status == ConnectionState.Connected;
        public static bool CanWrite(this IGattCharacteristic characteristic) => (characteristic.Properties & (CharacteristicProperties.Write | CharacteristicProperties.WriteWithoutResponse)) != 0;
        public static bool CanRead(this IGattCharacteristic characteristic) => (characteristic.Properties & CharacteristicProperties.Read) != 0;
        public static bool CanNotify(this IGattCharacteristic characteristic) => (characteristic.Properties & CharacteristicProperties.Notify) != 0;
    }

    class BleManager : IBleManager
    {
        readonly Printer _printer = new Printer();

        /// <summary>
        /// Fixed at Available here, where Shiny reports the adapter's actual state; RequestAccess
        /// below returns it without asking for permission.
        /// </summary>
        public AccessState Status => AccessState.Available;
        public bool IsScanning { get; private set; }

        public IObservable<AccessState> RequestAccess() => Observable.Return(Status);

        public IObservable<IPeripheral> ScanForUniquePeripherals() => Observable.Create<IPeripheral>(observer =>
        {
            IsScanning = true;
            var found = DeviceEvents.Later<IPeripheral>(_printer).Subscribe(observer.OnNext);
            return Disposable.Create(() => { found.Dispose(); IsScanning = false; });
        });

        public IObservable<IEnumerable<IPeripheral>> GetConnectedPeripherals() =>
            DeviceEvents.Later<IEnumerable<IPeripheral>>(_printer.IsConnected() ? new IPeripheral[] { _printer } : new IPeripheral[0]);

        public void StopScan() => IsScanning = false;
    }

    class Printer : IPeripheral
    {
        public string Name => "BT-Printer";
        public ConnectionState Status { get; private set; }

        /// <summary>
        /// Connects at once here. In Shiny, Connect only starts the attempt, and the status passes
        /// through Connecting before Connected.
        /// </summary>
        public void Connect() => Status = ConnectionState.Connected;

        public IObservable<IGattCharacteristic> WhenAnyCharacteristicDiscovered() =>
            DeviceEvents.Later<IGattCharacteristic>(new Characteristic(this, CharacteristicProperties.Read | CharacteristicProperties.Notify), new Characteristic(this, CharacteristicProperties.Write));

        class Characteristic : IGattCharacteristic
        {
            readonly Printer _printer;

            public Characteristic(Printer printer, CharacteristicProperties properties)
            {
                _printer = printer;
                Properties = properties;
            }

            public CharacteristicProperties Properties { get; }

            /// <summary>
            /// withResponse is ignored here; the bytes are appended to the output file and echoed
            /// back once.
            /// </summary>
            public IObservable<byte[]> Write(byte[] value, bool withResponse = true)
            {
                if (!this.CanWrite() || !_printer.IsConnected()) return Observable.Throw<byte[]>(new InvalidOperationException("characteristic not writable"));
                var output = Environment.GetEnvironmentVariable("DEBTCOLLECTION_PRINTER_OUT");
                if (string.IsNullOrEmpty(output)) output = Path.Combine(Xamarin.Essentials.DeviceHome.Home, "printer-out.txt");
                using (var file = new FileStream(output, FileMode.Append)) file.Write(value, 0, value.Length);
                return DeviceEvents.Later<byte[]>(value);
            }
        }
    }
}
