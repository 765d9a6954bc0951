/*
 * Defines the data shapes for online orders. OnlineOrderModel and OnlineOrderEntryModel pair a
 * master record with a list of detail records. SaveOnlineOrderModel and SaveOnlineOrderDetail
 * carry an order to be saved. The two shapes use different types for the same facts: ids are int
 * versus long, dates are string versus DateTime, coordinates are string versus double, and NotWalk
 * is bool versus int. Moving data between them therefore needs explicit parsing or conversion.
 */
using System;
using System.Collections.Generic;

namespace DebtCollectionApp.Models
{
    public class OnlineOrderModel
    {
        public int Id { get; set; }
        public int GroupId { get; set; }
        public int BranchId { get; set; }
        public int OfficeId { get; set; }
        public int ArpAccountId { get; set; }
        public string Notes { get; set; }
        public int CreatedBy { get; set; }
        public string CreationDate { get; set; }
        /// <summary>
        /// Nullable here, but SaveOnlineOrderModel.EditedBy is a non-nullable long, so a null value
        /// needs a substitute when mapped.
        /// </summary>
        public int? EditedBy { get; set; }
        public string EditingDate { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string TRANSACTION_NUMBER { get; set; }
        /// <summary>
        /// Nullable, unlike the non-nullable TotalAmount on SaveOnlineOrderModel.
        /// </summary>
        public decimal?  TotalAmount { get; set; }
        public bool NotWalk { get; set; }
        public int BranchIdFilter { get; set; }
    }
    public class OnlineOrderEntryModel
    {
        public OnlineOrderModel Master { get; set; }
        public List<OnlineOrderProductModel> Details { get; set; }
    }
    public class SaveOnlineOrderModel
    {
        public long GroupId { get; set; }
        public long BranchId { get; set; }
        public long OfficeId { get; set; }
        public long ArpAccountId { get; set; }
        public long CreatedBy { get; set;}
        public DateTime CreationDate { get; set; }
        public long EditedBy { get; set; }
        public DateTime EditingDate { get; set; }
        /// <summary>
        /// The internal setter means only code in the same assembly can assign Notes.
        /// </summary>
        public string Notes { get;internal set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public decimal  TotalAmount { get; set; }
        public string BranchIdFilter { get; set; }
        public int NotWalk { get; set; }
        public List<SaveOnlineOrderDetail> OrderDetails { get; set; }
        public SaveOnlineOrderModel()
        {

        }
    }
    public class SaveOnlineOrderDetail
    {
        public long Product { get; set; }
        public decimal  Qty { get; set; }
         public decimal  Price { get; set; }
        public decimal  Balance { get; set; }
        /// <summary>
        /// A per-line flag, so a removed line can still be sent inside OrderDetails.
        /// </summary>
        public bool IsDeleted { get; set; }
        public decimal Tax { get; set; }
        public decimal Total { get; set; }
        public string OrderNote { get; set; }

    }
}
