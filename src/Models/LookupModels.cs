/*
 * Plain data shapes for lookup answers. The four classes with a data property each wrap a list of
 * pairs. The pairs are named id and text in lookupData and ProductData, but Id and Name in
 * BranchData and BankData. ProductInfo, BounsData and ReseltFromCollection each carry one answer
 * rather than a list.
 */
using System.Collections.Generic;

namespace DebtCollectionApp.Models
{
    public class BranchData
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class DDLResult
    {
        public List<BranchData> data { get; set; }
    }

    public class lookupData
    {
        public int id { get; set; }
        public string text { get; set; }
    }

    public class DDLResultLookup
    {
        public List<lookupData> data { get; set; }
    }

    public class BankData
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class BankModel
    {
        public List<BankData> data { get; set; }
    }

    public class ProductData
    {
        public int id { get; set; }
        public string text { get; set; }
    }

    public class ProductModel
    {
        public List<ProductData> data { get; set; }
    }

    public class ProductInfo
    {
        /// <summary>
        /// Has the same Balance, Price and Uom fields as OnlineOrderProductModel, which names its
        /// tax ProductTax.
        /// </summary>
        public decimal Balance { get; set; }
        public decimal Price { get; set; }
        public string Uom { get; set; }
        public decimal Tax { get; set; }
    }

    public class BounsData
    {
        public decimal Bouns { get; set; }
    }

    public class ReseltFromCollection
    {
        public bool status { get; set; }
        public string ErorrMessage { get; set; }
    }
}
