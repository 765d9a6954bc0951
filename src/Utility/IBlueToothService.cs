/*
 * Defines an interface for listing Bluetooth device names and asynchronously printing text to a
 * named device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DebtCollectionApp.Utility
{
    public interface IBlueToothService
    {
        IList<string> GetDeviceList();
        Task Print(string deviceName, string text);
    }
}
