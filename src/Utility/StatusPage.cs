/*
 * Lists the status page kinds, each with a fixed integer value.
 */
namespace DebtCollectionApp.Utility
{
    public enum StatusPage
    {
        /// <summary>
        /// Zero, so an unset StatusPage defaults to None.
        /// </summary>
        None = 0,
        Collection = 1,
        Order = 2,
        Expiry = 3,
        Seeding = 4,
        Complain = 5
    }
}
