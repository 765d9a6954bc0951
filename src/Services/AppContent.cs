/*
 * Holds the relative endpoint paths that the app's HTTP calls append to the service base address.
 * It also keeps static session state that screens read and write between calls: the signed-in
 * user, the selected client account, page status and a check flag.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Utility;

namespace DebtCollectionApp.Services
{
    /// <summary>
    /// Each field is a path relative to ServicessClient.URL. Paths ending in "?" expect the caller
    /// to append a query string; the others take a request body or no parameters.
    /// </summary>
    class AppContent
    {
        public AppContent()
        {
        }
        public static string Post_Login = "Vibrant/OnlineCollectionMaster/LoginMobile";
        public static string Get_FillArpAccount = "Vibrant/OnlineCollectionMaster/FillArpAccountSearchableBySalesman?";
        public static string Get_GetAllBranch = "Vibrant/OnlineCollectionMaster/GetAllBranch?";
        public static string Get_GetBouns = "Vibrant/OnlineCollectionMaster/GetBounsProductByQty?";
        public static string Get_CatalogWithProductList = "Vibrant/OnlineCollectionMaster/GetCategoryAndProductByBranch?";
        public static string Get_FillBankData = "Vibrant/OnlineCollectionMaster/FillBank";
        public static string Post_Collection = "Vibrant/OnlineCollectionMaster/CreateCollection";
        public static string Post_CreateFollowup = "Vibrant/OnlineCollectionMaster/CreateFollowup";
        public static string Get_StatementAccounts = "Vibrant/OnlineCollectionMaster/GetStatementAccounts?";
        public static string Get_GetSammaryCollection = "Vibrant/OnlineCollectionMaster/GetSammaryCollection?";
        public static string Get_FillProductsSearchable = "Vibrant/OnlineCollectionMaster/FillProductsSearchable?";
        public static string Get_GetProductInfo = "Vibrant/OnlineCollectionMaster/GetProductInfo?";
        public static string Get_FollowupList = "Vibrant/OnlineCollectionMaster/GetListFollowupByUserAndDate?";
        public static string Get_FollowupData = "Vibrant/OnlineCollectionMaster/FillLookups?";
        public static string Post_Order = "Vibrant/OnlineCollectionMaster/SaveOrder?";
        public static string Post_OnlineOrder = "Vibrant/OnlineCollectionMaster/SaveOnlineOrder";
    }

    /// <summary>
    /// Process-wide state shared by every screen. Nothing here resets it, so values persist until
    /// they are reassigned.
    /// </summary>
    public static class InfoData{
        public static UserData userData;
        /// <summary>
        /// Reads through userData, so it throws a NullReferenceException if read before userData
        /// has been assigned.
        /// </summary>
        public static string UserName { get { return userData.UserName; } }
        public static StatusPage StatusPage { get; set; }
        public static ArpAccountData ClientAccountSelected { get; internal set; }
        /// <summary>
        /// Returns an empty string rather than null when no account is selected.
        /// </summary>
        public static string ClientNameSelected { get {
                if (ClientAccountSelected == null) return string.Empty;
                return ClientAccountSelected.text; } }

        public static bool IsCheckDouble { get; internal set; }
    }
}
