namespace DebtCollectionApp.Models
{
    /// <summary>
    /// One product line of an order, as AddProductPage sends it back to the order screens.
    /// </summary>
    public class OnlineOrderProductModel
    {
        public int Id { get; set; }
        public int OnlineOrderId { get; set; }
        public int Product { get; set; }
        public string ProductName { get; set; }
        public int Qty { get; set; }
        public decimal Price { get; set; }
        public decimal Balance { get; set; }
        public string Uom { get; set; }
        public decimal ProductTax { get; set; }
        public decimal TotalPrice { get; set; }
        public bool IsDeleted { get; set; }
        public int GroupId { get; set; }
        public int CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public int EditedBy { get; set; }
        public string EditingDate { get; set; }
    }
}
