/*
 * Each test runs one job end to end: it drives an AppPhone with text commands, asserts on the
 * screen text and alerts that come back, and then reads what the shared server stored through
 * BackOffice.Store. xUnit creates a new JobTests for each test, and the constructor empties the
 * server's posted data, so checks such as Single() see only what that test posted. Expected names
 * and ids come from the server's seed data, and expected amounts follow from the quantities and
 * amounts typed in.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using DebtCollectionApp.Services;
using DebtCollectionApp.ViewModel;
using Xunit;

namespace DebtCollectionApp.Tests
{
    /// <summary>
    /// One test for each job, run from its start as a collector runs it on the phone.
    /// </summary>
    [Collection("app")]
    public class JobTests
    {
        readonly BackOffice _office;

        public JobTests(BackOffice office)
        {
            _office = office;
            _office.Forget();
        }

        /// <summary>
        /// Invariant yyyy/MM/dd, so the expected day text stays the same under
        /// DeviceCulture("de-DE"); it is compared with dates the app shows.
        /// </summary>
        static string Today => DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

        [Fact]
        public void Start_signs_in_with_saved_credentials_else_opens_sign_in()
        {
            string home;
            // The first phone signs in with remember and is disposed; the second phone reuses its
            // Home folder and must open straight on MainPage.
            using (var phone = new AppPhone())
            {
                Assert.Contains("== LoginPage", phone.Screen);
                phone.SignIn(remember: true);
                home = phone.Home;
            }
            using (var phone = new AppPhone(home))
                Assert.Contains("== MainPage", phone.Screen);
        }

        [Fact]
        public void Sign_in_refuses_empty_fields_and_a_wrong_password()
        {
            using (var phone = new AppPhone())
            {
                // With only the email typed Login stays disabled; once both fields hold text it is
                // enabled, and the wrong password is refused with an alert.
                Assert.Contains("Button [Login] (disabled)", phone.Do("type Email collector@example.com"));
                Assert.Contains("? ALERT \"\" \"your email or password not corect\"", phone.Do("type Password wrong", "tap Login"));
                Assert.DoesNotContain("Button [Login] (disabled)", phone.Do("ok"));
                phone.Do("type Password pass123", "tap Login");
                Assert.Contains("== MainPage", phone.Screen);
                Assert.Contains("Label Sami Haddad", phone.Screen);
            }
        }

        [Fact]
        public void Menu_opens_each_item_and_signs_out()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn(remember: true);
                // Each menu entry is paired with the page it must open; back returns to MainPage
                // before the next one.
                foreach (var item in new[] { ("Statement", "StatementPage"), ("Home", "CollectionPage"), ("Collection Summary", "SummaryPage"), ("Other Services", "OtherServicesPage"), ("Client Location", "ClientLocationPage"), ("Phone Orders", "PhoneOrdersPage") })
                {
                    Assert.Contains("== " + item.Item2, phone.Open(item.Item1).Screen);
                    Assert.Contains("== MainPage", phone.Do("back"));
                }
                Assert.Contains("== MainPage", phone.Open("New Visit").Screen);
                phone.Do("menu", "tap Singout");
                Assert.Contains("== LoginPage", phone.Do("ok"));
                // Signing out asks for confirmation, and after ok the saved password must be gone.
                Assert.Null(Settings.Password);
            }
        }

        [Fact]
        public void New_visit_unlocks_the_order_within_50_metres_of_the_client()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().Do("tap Order");
                Assert.Contains("? ALERT \"Client Name\" \"Please Select client name\"", phone.Screen);
                phone.Do("ok");
                phone.PickClient("Al Noor Supermarket");
                Assert.Contains("Tap [Al Noor Supermarket]", phone.Screen);
                // Tapping the selected name reopens the client list; a client more than 50 m from
                // the phone's default fix is refused with an alert, and Order then asks for a
                // client again. Switching back to the first client, within range, lets Order open
                // OrderPage.
                Assert.Contains("Sorry !!,..You are not in Range of 50m", phone.Do("tap Al Noor Supermarket", "tap Green Valley Grocery"));
                Assert.Contains("Please Select client name", phone.Do("ok", "tap Order"));
                phone.Do("ok", "tap Green Valley Grocery", "tap Al Noor Supermarket");
                Assert.Contains("== OrderPage", phone.Do("tap Order"));
            }
        }

        [Fact]
        public void Order_with_quantities_bonus_added_product_and_location_is_saved()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().PickClient("Al Noor Supermarket");
                // Ticks the first CheckBox on the visit screen before Order; the posted notes are
                // then expected to start with DoubleVisit###.
                phone.Do("tap " + phone.Line("CheckBox"), "tap Order", "pick Branch 0");
                phone.Do("tap " + phone.Line("Tap [Beverages]"));
                // A lone "." is typed into the quantity entry first and must not stop the later 10
                // from being taken; the 14.500 on the row is the TotalAmount and line Total the
                // server is then expected to hold.
                phone.Do($"type {phone.Line("Entry", phone.Line("Item Orange Juice 1L"))} .");
                phone.Do($"type {phone.Line("Entry", phone.Line("Item Orange Juice 1L"))} 10");
                Assert.Contains("Item Orange Juice 1L | 1 | 1.250 | 16 | 14.500", phone.Screen);
                // The added product row shows 2 × 0.500 = 1.000.
                phone.Do("tap icon:f067", "type Product Chocolate", "tap Chocolate Bar", "type Quantity 2", "tap Save");
                Assert.Contains("Item Chocolate Bar | 2 | 0.500 | 1.000", phone.Screen);
                Assert.Contains("? ALERT \"Successfully\" \"Saved Successfully \"", phone.Do("type Notes first order", "tap Save"));
                Assert.Contains("== FllowupExpiryPage", phone.Do("ok"));
            }
            // Exactly one order must have been posted; Posted is the order body as the app sent
            // it, so its fields carry the app's own names. The latitude is the first half of
            // AppPhone's default gps text.
            var order = _office.Store()["Orders"].Single()["Posted"];
            Assert.Equal(1001, (int)order["ArpAccountId"]);
            Assert.Equal("DoubleVisit### first order", (string)order["Notes"]);
            Assert.Equal(31.9541, (double)order["Latitude"]);
            Assert.Equal(14.5m, (decimal)order["TotalAmount"]);
            var line = order["OrderDetails"].Single();
            Assert.Equal(101, (int)line["Product"]);
            Assert.Equal(10m, (decimal)line["Qty"]);
            Assert.Equal(14.5m, (decimal)line["Total"]);
        }

        [Fact]
        public void Expiry_is_saved_with_note_and_attachment_and_leads_to_seeding()
        {
            // The file holds "expired stock", 13 characters written as 13 bytes, which is the Size
            // the server must record for the attachment.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "expired stock");
            using (var phone = new AppPhone())
            {
                // The file path is sent as its own command right after Upload, answering the file
                // choice; the screen must then show the file name.
                phone.VisitTo("FllowupExpiryPage").Do("type txtNote two boxes expired", "tap Upload", file);
                Assert.Contains(Path.GetFileName(file), phone.Screen);
                Assert.Contains("Saved successfully", phone.Do("tap Save"));
                Assert.Contains("== FollowupSeedingPage", phone.Do("ok"));
            }
            // Last takes the newest follow-up, the one saved on this page.
            var followup = _office.Store()["Followups"].Last();
            Assert.Equal(509702, (int)followup["FollowupType"]);
            Assert.Equal("two boxes expired", (string)followup["Notes"]);
            Assert.Equal(13, (int)followup["Files"].Single()["Size"]);
        }

        [Fact]
        public void Seeding_is_saved_and_leads_to_feedback()
        {
            // de-DE gives dotted dates and a decimal comma on the phone; the FollowupDate check
            // below still expects slash-separated yyyy/MM/dd.
            using (new DeviceCulture("de-DE"))
            using (var phone = new AppPhone())
            {
                phone.VisitTo("FollowupSeedingPage").Do("type txtNote new shelf placed", "tap Save");
                Assert.Contains("== FollowupComplainPage", phone.Do("ok"));
            }
            var followup = _office.Store()["Followups"].Last();
            Assert.Equal(509705, (int)followup["FollowupType"]);
            Assert.Equal("new shelf placed", (string)followup["Notes"]);
            Assert.Matches(@"^\d{4}/\d\d/\d\d$", (string)followup["FollowupDate"]);
        }

        [Fact]
        public void Feedback_is_saved_and_leads_to_collection()
        {
            using (new DeviceCulture("de-DE"))
            using (var phone = new AppPhone())
            {
                phone.VisitTo("FollowupComplainPage").Do("type txtNote late delivery", "tap Save");
                Assert.Contains("== CollectionPage", phone.Do("ok"));
            }
            var followup = _office.Store()["Followups"].Last();
            Assert.Equal(509706, (int)followup["FollowupType"]);
            Assert.Equal("late delivery", (string)followup["Notes"]);
            Assert.Matches(@"^\d{4}/\d\d/\d\d$", (string)followup["FollowupDate"]);
        }

        [Fact]
        public void Collection_with_cash_and_a_cheque_is_saved_and_its_receipt_printed()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "cheque scan");
            using (new DeviceCulture("de-DE"))
            using (var phone = new AppPhone())
            {
                // Cash 50 plus one cheque of 200 gives the Total of 250 asserted on the screen and
                // on the receipt.
                phone.VisitTo("CollectionPage").Do("type Receipt No. R-7", "type Cash Amount 50", "type Notes paid in part");
                phone.Do("tap icon:f067", "type No. CH-1", "type Amount 200", "pick Bank 1", "tap Upload", file, "tap Save");
                // The cheque row shows its number, today's due date, the amount and the bank
                // picked.
                Assert.Contains("Item CH-1 | " + Today + " | 200 | Housing Bank", phone.Screen);
                Assert.Matches(@"Label Total\n\d+\. Label 250", phone.Screen);
                // The collection is saved, then a printer scan is started and BT-Printer chosen;
                // the receipt text lands in PrinterOut and the phone ends on MainPage.
                phone.Do("tap Save", "tap Scan", "tap BT-Printer");
                Assert.Contains("== MainPage", phone.Screen);
                var receipt = File.ReadAllText(phone.PrinterOut);
                Assert.Contains("R-7", receipt);
                Assert.Matches(@"No\.\s+CH-1\n", receipt);
                Assert.Matches(@"Bank\s+Housing Bank\n", receipt);
                // The optional decimal part lets 200 and 250 pass whether or not they are printed
                // with trailing zeros.
                Assert.Matches(@"Total Of Cheque\s+200(\.0*)?\n", receipt);
                Assert.Matches(@"\nTotal\s+250(\.0*)?\n", receipt);
            }
            var collection = _office.Store()["Collections"].Single();
            Assert.Equal(1001, (int)collection["ArpAccount"]);
            Assert.Equal(50m, (decimal)collection["CashAmount"]);
            Assert.Equal("CH-1", (string)collection["Cheques"].Single()["ChequeNo"]);
            // The server keeps the cheque scan under the field Attachment_CH-1, named from the
            // cheque number; it keeps multipart parts that have a file name or whose field starts
            // with Attachment.
            Assert.Equal("Attachment_CH-1", (string)collection["Files"].Single()["Field"]);
        }

        [Fact]
        public void Statement_of_the_selected_client_shows_the_range_with_running_balance()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().PickClient("Al Noor Supermarket").Open("Statement");
                phone.Do("pick DateFrom 2025/01/01", "tap Show");
                Assert.Contains("Item 2025/01/01", phone.Screen);
                // Picking DateFrom 2025/01/01 keeps only rows on or after that day; with the store
                // emptied only seeded entries make rows, and 75.250 and 145.750 must appear side
                // by side as the server writes amounts with three decimals.
                Assert.Contains("| 75.250 | 145.750", phone.Screen);
            }
        }

        [Fact]
        public void Collection_summary_shows_the_days_cash_and_cheques()
        {
            // Posts a collection straight to the server with every field in the query string and
            // an empty multipart body, since the server reads fields from the query: account 1002,
            // cash 40 and one cheque of 60, created by user 11 today. The summary sums cash and
            // cheques per creator and day, so it shows 40 and 60 only if user 11 is the user
            // SignIn uses; a refused save would still pass Post, and only the screen check catches
            // it.
            _office.Post("Vibrant/OnlineCollectionMaster/CreateCollection?model.Master.ArpAccount=1002&model.Master.CashAmount=40&model.Master.ManualReceiptNo=S-1&model.Master.CreatedBy=11&model.Master.CreationDate=" + Today +
                "&model.Cheques[0].ChequeNo=9&model.Cheques[0].ChequeAmount=60&model.Cheques[0].DrawerBank=1", new MultipartFormDataContent());
            using (var phone = new AppPhone())
            {
                phone.SignIn().Open("Collection Summary");
                Assert.Matches(@"Label Cheques\n\d+\. Label 40\n\d+\. Label 60", phone.Screen);
            }
        }

        [Fact]
        public void Other_services_show_the_portal()
        {
            // The Other Services page must show a WebView on the server's /Portal address.
            using (var phone = new AppPhone())
                Assert.Contains("WebView " + _office.Address + "Portal", phone.SignIn().Open("Other Services").Screen);
        }

        [Fact]
        public void Client_location_sends_the_device_position()
        {
            using (new DeviceCulture("de-DE"))
            using (var phone = new AppPhone(gps: ""))
            {
                phone.SignIn().Open("Client Location").PickClient("Green Valley Grocery").Do("tap Send Location");
                Assert.Contains("? ALERT \"Location Alert\" \"GPS Location Premission Required\"", phone.Do("yes"));
                // The variable is changed while the phone is running and the retry then succeeds,
                // so the position is read when Send Location is confirmed, not when the phone
                // starts.
                Environment.SetEnvironmentVariable("DEBTCOLLECTION_GPS", "31.95,35.91");
                phone.Do("ok"); phone.PickClient("Green Valley Grocery").Do("tap Send Location");
                Assert.Contains("? ALERT \"Successfully\"", phone.Do("yes"));
            }
            // Only the location follow-up was posted; its Notes hold the position as
            // latitude,longitude text.
            var followup = _office.Store()["Followups"].Single();
            Assert.Equal(509708, (int)followup["FollowupType"]);
            Assert.Equal(1003, (int)followup["ArpAccountId"]);
            Assert.Equal("31.95,35.91", (string)followup["Notes"]);
        }

        [Fact]
        public void Phone_order_for_a_picked_customer_is_saved()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().Open("Phone Orders").Do("pick Branch 0");
                phone.Do("tap " + phone.Line("Tap [Snacks]"));
                phone.Do($"type {phone.Line("Entry", phone.Line("Item Chocolate Bar"))} 12");
                // Saving with no client picked is refused with an alert, and no order reaches the
                // server from it.
                Assert.Contains("? ALERT \"\" \"Please fill all fields\"", phone.Do("tap Save"));
                phone.Do("ok"); phone.PickClient("Al Amal Pharmacy");
                // After picking the client, the quantity is entered again as 24; 24 × 0.500 =
                // 12.000 matches the TotalAmount posted below.
                phone.Do($"type {phone.Line("Entry", phone.Line("Item Chocolate Bar"))} 24");
                Assert.Contains("Item Chocolate Bar | 2 | 0.500 | 16 | 12.000", phone.Screen);
                Assert.Contains("? ALERT \"Successfully\"", phone.Do("tap Save"));
                // A successful save clears the branch picker and leaves the page not loading.
                Assert.Contains("Picker Branch = \"\"", phone.Do("ok"));
                Assert.False(((CollectionViewModel)phone.Page.BindingContext).IsLoading);
            }
            var order = _office.Store()["Orders"].Single()["Posted"];
            Assert.Equal(1002, (int)order["ArpAccountId"]);
            Assert.Equal(12m, (decimal)order["TotalAmount"]);
            Assert.Equal(105, (int)order["OrderDetails"].Single()["Product"]);
        }

        [Fact]
        public void Home_tabs_list_follow_ups_by_date_add_one_and_switch_language()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().Open("Home").Do("tap Follow-up");
                Assert.Contains("Label NoDataSubmitted", phone.Screen);
                // Saving a new follow-up with nothing filled in is refused with an alert.
                Assert.Contains("? ALERT \"\" \"Plese fill All required Fields\"", phone.Do("tap +", "tap Save"));
                // The customer filter keeps names containing the typed text: "r" must list a name
                // with an r and hide one without.
                phone.Do("ok", "type CustomerFilterEntry r");
                Assert.Contains("Item Al Noor Bookshop", phone.Screen);
                Assert.DoesNotContain("Item Aqaba Sea Foods", phone.Screen);
                phone.Do("type CustomerFilterEntry amal", "tap Al Amal Pharmacy", "pick BranchPicker Collection", "type txtNote call back on sunday", "tap Save", "ok");
                // After refresh the new follow-up is listed on the default date, and picking
                // 2025/01/01 leaves the list empty again.
                Assert.Contains("== FollowupListTap", phone.Do("tap refresh"));
                Assert.Contains("Item Follow-up Type |  Collection | Client Name |  Al Amal Pharmacy", phone.Screen);
                phone.Do("pick txtDateTransaction 2025/01/01", "tap refresh");
                Assert.Contains("Label NoDataSubmitted", phone.Screen);
                phone.Do("tap Language");
                // Switching to Arabic turns the layout right-to-left and renames the tabs.
                Assert.Contains("[flow RightToLeft]", phone.Do("Arabic"));
                Assert.Contains("Tab [المتابعة]", phone.Screen);
            }
        }
    }
}
