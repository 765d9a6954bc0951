using System.Collections.Generic;

namespace DebtCollectionApp.Models
{
    /// <summary>
    /// One client account; GPSLocation holds "lat,lon" or null when none is stored.
    /// </summary>
    public class ArpAccountData
    {
        public int id { get; set; }
        public string text { get; set; }
        public int Taxable { get; set; }
        public string GPSLocation { get; set; }
    }

    public class ArpAccountModle
    {
        public List<ArpAccountData> data { get; set; }
    }
}
