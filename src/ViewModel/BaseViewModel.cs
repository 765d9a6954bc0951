/*
 * Base for view models. SetProperty stores a new value and raises PropertyChanged only when the
 * default equality comparer sees a change, and it returns whether it did; IsLoading uses it.
 * IsConnected reads the network state on every get and counts only full Internet access as
 * connected, so Local or ConstrainedInternet give false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace DebtCollectionApp.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _IsLoading;
        public bool IsLoading
        {
            get => _IsLoading;
            set => SetProperty(ref _IsLoading, value);
        }

        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
