/*
 * Persists login and language choices in the platform Preferences store. Password, Email and
 * Language are encrypted by EncryptionSecurity on write and decrypted on read; ClearLogin deletes
 * the saved keys.
 */
using Xamarin.Essentials;
using DebtCollectionApp.Utility;
namespace DebtCollectionApp.Services
{
    public static class Settings
    {
        public static bool LastUsedCheck
        {
            get { return Preferences.Get(nameof(LastUsedCheck), false); }
            set { Preferences.Set(nameof(LastUsedCheck), value); }
        }

        public static string Password
        {
            // An unset key reads as an empty string, which Decrypt turns into null. Callers
            // therefore get null, not "", when nothing is stored or the stored value cannot be
            // decrypted.
            get { return EncryptionSecurity.Decrypt(Preferences.Get(nameof(Password), string.Empty)); }
            set { Preferences.Set(nameof(Password), EncryptionSecurity.Encrypt(value)); }
        }
        public static string Email
        {
            get { return EncryptionSecurity.Decrypt(Preferences.Get(nameof(Email), string.Empty)); }
            set { Preferences.Set(nameof(Email), EncryptionSecurity.Encrypt(value)); }
        }
        public static string Language
        {
            get { return EncryptionSecurity.Decrypt(Preferences.Get(nameof(Language), string.Empty)); }
            set { Preferences.Set(nameof(Language), EncryptionSecurity.Encrypt(value)); }
        }
        public static void ClearLogin()
        {
            Preferences.Remove(nameof(LastUsedCheck));
            Preferences.Remove(nameof(Password));
            Preferences.Remove(nameof(Language));
            Preferences.Remove(nameof(Email));
            Preferences.Remove(nameof(Language));
        }
    }
}
