/*
 * A single-method interface whose implementer closes the running application.
 */
namespace DebtCollectionApp.Utility
{
    public interface ICloseAppliction
    {
        void CloseApp();
    }
}
