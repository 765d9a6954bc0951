/*
 * Holds account statement data. StatementData is one ledger line whose debit, credit and balance
 * amounts are all strings. StatementModle wraps a list of those lines with an integer Total.
 * EditedStatement holds display text, including color values kept as strings.
 */
using System;
using System.Collections.Generic;

namespace DebtCollectionApp.Models
{
    public class StatementData
    {
        public int ID { get; set; }
        public int TransId { get; set; }
        public int DetailId { get; set; }
        public string Date { get; set; }
        public string Type { get; set; }
        public string VoucherNo { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// These amounts are strings, so any arithmetic on them requires parsing first.
        /// </summary>
        public string Dr { get; set; }
        public string Cr { get; set; }
        public string BalanceCr { get; set; }
        public string BalanceDr { get; set; }
        public string Balance { get; set; }
        public string TotalBalance { get; set; }
    }

    public class StatementModle
    {
        public List<StatementData> data { get; set; }
        public int Total { get; set; }
    }
    public class EditedStatement
    {
        public string Date { get; set; }
        public string Amount { get; set; }
        public string Deails { get; set; }
        public string Balance { get; set; }
        public string ColorDr { get; set; }
        public string ColorBalance { get; set; }
    }

}
