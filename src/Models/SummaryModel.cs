/*
 * Holds two decimal totals, cash and Cheques, in one object.
 */
namespace DebtCollectionApp.Models
{
    public class SummaryModel
    {
        public decimal cash { get; set; }
        public decimal Cheques { get; set; }
    }
}
