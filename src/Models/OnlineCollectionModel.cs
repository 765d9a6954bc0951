/*
 * Describes a collection receipt of cash and cheques: OnlineCollectionEntryModel pairs one Master
 * header with an observable list of cheques, which tells bound views when cheques are added or
 * removed. OnlineCollectionChequesModel keeps the due date as text and adds BankData and an
 * Attach. OnlineCollectionChequesModelTo has the other cheque fields, with a DateTime due date.
 * Attachments and image uploads both carry file contents as bytes next to a name.
 */
using System;
using System.Collections.ObjectModel;

namespace DebtCollectionApp.Models
{
    /// <summary>
    /// Receipt header; its non-null properties travel in the query string as model.Master.*.
    /// </summary>
    public class OnlineCollectionMasterModel
    {
        /// <summary>
        /// Only the header's string properties can be null and so be left out of the query string.
        /// Id, CashAmount and the other numbers are always sent, as 0 when unset.
        /// </summary>
        public int Id { get; set; }
        public int GroupId { get; set; }
        public int BranchId { get; set; }
        public int OfficeId { get; set; }
        public int ArpAccount { get; set; }
        public decimal CashAmount { get; set; }
        public string ManualReceiptNo { get; set; }
        public string Receiptnotes { get; set; }
        public string ReceiptImage { get; set; }
        public int CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public int EditedBy { get; set; }
        public string EditingDate { get; set; }
    }

    public class OnlineCollectionChequesModel
    {
        public int Id { get; set; }
        public int? OnlineCollectionId { get; set; }
        public int GroupId { get; set; }
        public int BranchId { get; set; }
        public int OfficeId { get; set; }
        public string ChequeNo { get; set; }
        public string ChequeDueDate { get; set; }
        public decimal ChequeAmount { get; set; }
        public int DrawerBank { get; set; }
        public string BankData { get; set; }
        public int CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public int EditedBy { get; set; }
        public string EditingDate { get; set; }
        public AttachmentModel Attach { get; set; }
    }

    public class OnlineCollectionChequesModelTo
    {
        public int Id { get; set; }
        public int? OnlineCollectionId { get; set; }
        public int GroupId { get; set; }
        public int BranchId { get; set; }
        public int OfficeId { get; set; }
        public string ChequeNo { get; set; }
        /// <summary>
        /// A DateTime here, while OnlineCollectionChequesModel keeps ChequeDueDate as text, so
        /// moving a cheque between the two needs parsing or formatting.
        /// </summary>
        public DateTime ChequeDueDate { get; set; }
        public decimal ChequeAmount { get; set; }
        public int DrawerBank { get; set; }
        public int CreatedBy { get; set; }
        public string CreationDate { get; set; }
        public int EditedBy { get; set; }
        public string EditingDate { get; set; }
    }

    public class OnlineCollectionEntryModel
    {
        public OnlineCollectionMasterModel Master { get; set; }
        public ObservableCollection<OnlineCollectionChequesModel> Cheques { get; set; }
    }

    public class AttachmentModel
    {
        public string Key { get; set; }
        public string fileName { get; set; }
        /// <summary>
        /// Holds the file's bytes, not a path string.
        /// </summary>
        public byte[] pathFile { get; set; }
    }

    public class ImageUpLoad
    {
        public byte[] DataArray { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
