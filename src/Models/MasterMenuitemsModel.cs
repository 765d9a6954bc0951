/*
 * Status and the three colours raise PropertyChanged only on a real change, so a shown tile
 * restyles itself. ID, Title, TargetType and StatusName notify nothing, so later changes to them
 * do not reach the screen.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DebtCollectionApp.Utility;
using Xamarin.Forms;

namespace DebtCollectionApp.Models
{
    /// <summary>
    /// A menu item or a visit tile; the tile colours change while it is shown.
    /// </summary>
    public class MasterMenuitemsModel : INotifyPropertyChanged
    {
        bool _Status;
        Color _TextColor, _BackGroundColor, _BorderColor;

        public int ID { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Null makes MenuPage show a new MainPage. Any other value must be a Page type with a
        /// public parameterless constructor, because MenuPage builds it with
        /// Activator.CreateInstance.
        /// </summary>
        public Type TargetType { get; set; }
        public StatusPage StatusName { get; set; }
        public bool Status { get => _Status; set => Set(ref _Status, value); }
        public Color TextColor { get => _TextColor; set => Set(ref _TextColor, value); }
        public Color BackGroundColor { get => _BackGroundColor; set => Set(ref _BackGroundColor, value); }
        public Color BorderColor { get => _BorderColor; set => Set(ref _BorderColor, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
