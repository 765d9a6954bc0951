namespace DebtCollectionApp.Models
{
    /// <summary>
    /// A follow-up of the list, with its type and reminder date already as text.
    /// </summary>
    public class OnlineFollowupModel
    {
        public int Id { get; set; }
        public int ArpAccountId { get; set; }
        public string ArpAccountName { get; set; }
        public int FollowupType { get; set; }
        public string FollowupTypeString { get; set; }
        public string ReminderDateString { get; set; }
        public string Notes { get; set; }
    }
}
