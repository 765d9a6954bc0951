/*
 * Holds the state for entering a skip reason, either typed or by voice, with ReasonText as the
 * entered text and a command to send it. Typed and voice input are kept mutually exclusive through
 * IsVoiceType.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace DebtCollectionApp.ViewModel
{
    public class SkipReasonViewModel : BaseViewModel
    {
        private bool _IsEditorType;
        public bool IsEditorType
        {
            get => this._IsEditorType;
            set
            {
                SetProperty(ref this._IsEditorType, value);
            }
        }

        private bool _IsVoiceType;
        public bool IsVoiceType
        {
            get => this._IsVoiceType;
            set
            {
                SetProperty(ref this._IsVoiceType, value);
                // Setting IsVoiceType always sets IsEditorType to the opposite, so the editor
                // shows only while voice input is off.
                IsEditorType = !IsVoiceType;
            }
        }

        private string _ReasonText;
        public string ReasonText
        {
            get => this._ReasonText;
            set
            {
                SetProperty(ref this._ReasonText, value);
            }
        }
        public ICommand SendSkipReasion { get; protected set; }

        public SkipReasonViewModel()
        {
            // Setting this to false also makes IsEditorType true, so the screen starts in typed
            // mode.
            this.IsVoiceType = false;
            this.SendSkipReasion = new Command(SkipReasonCommand);
        }

        void SkipReasonCommand(object obj)
        { 

        }
    }
}
