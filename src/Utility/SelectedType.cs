namespace DebtCollectionApp.Utility
{
    /// <summary>
    /// Follow-up types of the back office (children of lookup 509700).
    /// </summary>
    public enum SelectedType
    {
        Client_Order = 509701,
        Client_Expiry = 509702,
        Client_Collection = 509703,
        Client_Seeding = 509705,
        Client_Complain = 509706
    }
}
