/*
 * An interface for switching the user interface between right-to-left and left-to-right layout.
 */
namespace DebtCollectionApp.Utility
{
    public interface ILanguages
    {
        void SetUI_RTL();
        void SetUI_LTR();
    }
}
