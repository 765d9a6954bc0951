using System.Globalization;
using System.Resources;

namespace DebtCollectionApp.Resources
{
    /// <summary>
    /// Strongly typed access to AppResources.resx; Culture picks the language (AppResources.ar.resx
    /// for Arabic).
    /// </summary>
    public class AppResources
    {
        static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("DebtCollectionApp.Resources.AppResources", typeof(AppResources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string AddNewCheque => ResourceManager.GetString("AddNewCheque", Culture);
        public static string AddNewProductOrder => ResourceManager.GetString("AddNewProductOrder", Culture);
        public static string Amount => ResourceManager.GetString("Amount", Culture);
        public static string Attachment => ResourceManager.GetString("Attachment", Culture);
        public static string Balance => ResourceManager.GetString("Balance", Culture);
        public static string Bank => ResourceManager.GetString("Bank", Culture);
        public static string Bouns => ResourceManager.GetString("Bouns", Culture);
        public static string Branch => ResourceManager.GetString("Branch", Culture);
        public static string Cash => ResourceManager.GetString("Cash", Culture);
        public static string CashAmount => ResourceManager.GetString("CashAmount", Culture);
        public static string Cheques => ResourceManager.GetString("Cheques", Culture);
        public static string ChequesFream => ResourceManager.GetString("ChequesFream", Culture);
        public static string Collection => ResourceManager.GetString("Collection", Culture);
        public static string CR => ResourceManager.GetString("CR", Culture);
        public static string CustomerFilter => ResourceManager.GetString("CustomerFilter", Culture);
        public static string Date => ResourceManager.GetString("Date", Culture);
        public static string Detail => ResourceManager.GetString("Detail", Culture);
        public static string DR => ResourceManager.GetString("DR", Culture);
        public static string DueDate => ResourceManager.GetString("DueDate", Culture);
        public static string Followup => ResourceManager.GetString("Followup", Culture);
        public static string FollowupDate => ResourceManager.GetString("FollowupDate", Culture);
        public static string FollowupType => ResourceManager.GetString("FollowupType", Culture);
        public static string From => ResourceManager.GetString("From", Culture);
        public static string language => ResourceManager.GetString("language", Culture);
        public static string Logout => ResourceManager.GetString("Logout", Culture);
        public static string ManualReciptNo => ResourceManager.GetString("ManualReciptNo", Culture);
        public static string No => ResourceManager.GetString("No", Culture);
        public static string Nocatalog => ResourceManager.GetString("Nocatalog", Culture);
        public static string NoItem => ResourceManager.GetString("NoItem", Culture);
        public static string Notes => ResourceManager.GetString("Notes", Culture);
        public static string Order => ResourceManager.GetString("Order", Culture);
        public static string OrderDate => ResourceManager.GetString("OrderDate", Culture);
        public static string Price => ResourceManager.GetString("Price", Culture);
        public static string Product => ResourceManager.GetString("Product", Culture);
        public static string Qty => ResourceManager.GetString("Qty", Culture);
        public static string Quantity => ResourceManager.GetString("Quantity", Culture);
        public static string ReminderDate => ResourceManager.GetString("ReminderDate", Culture);
        public static string Save => ResourceManager.GetString("Save", Culture);
        public static string Show => ResourceManager.GetString("Show", Culture);
        public static string Statement => ResourceManager.GetString("Statement", Culture);
        public static string Summary => ResourceManager.GetString("Summary", Culture);
        public static string Tax => ResourceManager.GetString("Tax", Culture);
        public static string To => ResourceManager.GetString("To", Culture);
        public static string Total => ResourceManager.GetString("Total", Culture);
        public static string TotalOfCheque => ResourceManager.GetString("TotalOfCheque", Culture);
        public static string Uplode => ResourceManager.GetString("Uplode", Culture);
    }
}
