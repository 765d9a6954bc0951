/*
 * Drives the app end to end through an AppPhone, a scripted device whose Do steps ("tap", "type",
 * "pick", "ok") return the screen as text, and checks the results against the view model and the
 * BackOffice store. Most tests build their own phone in a using block and start it with SignIn,
 * PickClient or VisitTo. Totals and lists are read straight from the page's binding context
 * through Model. Some tests seed the shared office with Post before the phone starts, and some
 * read what the app sent through Store afterwards. Alerts show in the screen text as "? ALERT"
 * lines and are closed with "ok".
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using DebtCollectionApp.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace DebtCollectionApp.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    [Collection("app")]
    public class RuleTests
    {
        /// <summary>
        /// The office is shared by every test class in the "app" collection, so it can still hold
        /// what an earlier test posted.
        /// </summary>
        readonly BackOffice _office;

        /// <summary>
        /// xUnit builds a new RuleTests for every test, so Forget runs before each test and not
        /// once per class.
        /// </summary>
        public RuleTests(BackOffice office)
        {
            _office = office;
            _office.Forget();
        }

        /// <summary>
        /// Casts the binding context of the phone's current page. It throws InvalidCastException
        /// when that page is bound to a different type, so call it only while a page backed by
        /// CollectionViewModel is showing.
        /// </summary>
        static CollectionViewModel Model(AppPhone phone) => (CollectionViewModel)phone.Page.BindingContext;

        [Fact]
        public void Stored_settings_are_encrypted_with_a_fresh_salt_and_read_back()
        {
            // Encrypting the same text twice must give different cipher texts, yet both must
            // decrypt to the input. Text that is not a cipher text decrypts to null instead of
            // throwing.
            var first = EncryptionSecurity.Encrypt("collector@example.com");
            Assert.NotEqual(first, EncryptionSecurity.Encrypt("collector@example.com"));
            Assert.Equal("collector@example.com", EncryptionSecurity.Decrypt(first));
            Assert.Null(EncryptionSecurity.Decrypt("not a cipher text"));
            using (var phone = new AppPhone())
            {
                // Signing in with remember set stores the password through Settings. The test
                // reads it back as plain text, then checks that the preferences file on disk does
                // not hold it in the clear.
                phone.SignIn(remember: true);
                Assert.Equal("pass123", Settings.Password);
                Assert.DoesNotContain("pass123", File.ReadAllText(Path.Combine(phone.Home, "preferences.json")));
            }
        }

        [Fact]
        public void Query_string_of_a_post_skips_empty_values_and_escapes_the_rest()
        {
            var master = new OnlineCollectionMasterModel { ArpAccount = 1001, CashAmount = 50, Receiptnotes = "paid & thanks" };
            // Id and GroupId are 0 and still appear, so zero numbers are kept while unset values
            // such as ManualReceiptNo and EditingDate are left out. The assertion also pins Id
            // without the prefix. In the notes, the space becomes "+" and "&" becomes "%26", so
            // they cannot split the query.
            var query = master.GetQueryString("model.Master.");
            Assert.StartsWith("Id=0&model.Master.GroupId=0&", query);
            Assert.Contains("&model.Master.ArpAccount=1001&model.Master.CashAmount=50&", query);
            Assert.Contains("&model.Master.Receiptnotes=paid+%26+thanks&", query);
            Assert.DoesNotContain("ManualReceiptNo", query);
            Assert.DoesNotContain("EditingDate", query);
        }

        [Theory]
        [InlineData("31.9800,35.9106", "Al Noor Supermarket", "? ALERT \"Location Alert\" \"Sorry !!,..You are not in Range of 50m \"")]
        [InlineData(null, "Al Noor Supermarket", "? ALERT \"Location Alert\" \"GPS Location Premission Required\"")]
        [InlineData("31.9539,35.9106", "Al Noor Supermarket", null)]
        [InlineData("31.9800,35.9106", "Rainbow Street Cafe", null)]
        public void Order_unlocks_only_near_the_clients_stored_position(string gps, string client, string alert)
        {
            // Each row sets the phone's position. A position away from the client gives the range
            // alert, and no position at all asks for permission. After either alert, Order stays
            // locked and the client has to be picked again. The last row puts the same far
            // position with another client and still opens the order page.
            using (var phone = new AppPhone(gps: gps))
            {
                phone.SignIn().PickClient(client);
                if (alert != null)
                {
                    Assert.Contains(alert, phone.Screen);
                    phone.Do("ok", "tap Order");
                    Assert.Contains("Please Select client name", phone.Screen);
                }
                else Assert.Contains("== OrderPage", phone.Do("tap Order"));
            }
        }

        [Fact]
        public void Client_popup_pages_through_every_account_and_searches_the_server()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().Do("tap Select Client Name");
                Assert.Contains("Item Al Noor Bookshop", phone.Screen);
                // The popup's first page shows 14 accounts. Searching narrows the list to the two
                // matching names in server order, and clearing the text brings back the full first
                // page.
                Assert.Equal(14, phone.Screen.Split('\n').Count(l => l.Contains(". Item ")));
                phone.Do("type Client Name noor");
                Assert.Equal(new[] { "Al Noor Supermarket", "Al Noor Bookshop" },
                    phone.Screen.Split('\n').Where(l => l.Contains(". Item ")).Select(l => l.Substring(l.IndexOf("Item ") + 5).Trim()));
                phone.Do("type Client Name ");
                Assert.Equal(14, phone.Screen.Split('\n').Count(l => l.Contains(". Item ")));
            }
        }

        [Fact]
        public void Catalog_falls_back_to_the_minor_price_and_marks_recalled_products()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().PickClient("Al Noor Supermarket").Do("tap Order", "pick Branch 0");
                // Branch 0 loads the catalogs. A catalog holding a recalled product, such as 103,
                // gets a red header, and that product's text is red.
                var catalogs = Model(phone).CatalogWithProductList;
                var beverages = catalogs.Single(c => c.KeyName == "Beverages");
                var snacks = catalogs.Single(c => c.KeyName == "Snacks");
                Assert.Equal("Red", beverages.HeaderColor);
                Assert.Equal("#3b8ebb", snacks.HeaderColor);
                Assert.Equal("Red", beverages.ResultToView.Single(p => p.Id == 103).textColor);
                Assert.Equal("Black", beverages.ResultToView.Single(p => p.Id == 101).textColor);
                // Product 104 has no regular price, so the minor price 0.350 is shown. Product 102
                // carries no tax.
                Assert.Equal(0.350m, snacks.ResultToView.Single(p => p.Id == 104).price);
                Assert.Equal(0m, beverages.ResultToView.Single(p => p.Id == 102).tax);
                phone.Do("tap " + phone.Line("Tap [Snacks]"));
                // The quantity entry is found on the line below the product's item line, and 2 is
                // typed into it. Worked: 2 × 0.350 = 0.700, and 0.700 plus 16 % tax = 0.812, which
                // also shows as the footer label.
                phone.Do($"type {phone.Line("Entry", phone.Line("Item Potato Chips 50g"))} 2");
                Assert.Contains("Item Potato Chips 50g | 0 | 0.350 | 16 | 0.812", phone.Screen);
                Assert.Contains("Label 0.812", phone.Screen);
            }
        }

        [Fact]
        public void Order_totals_follow_added_edited_and_deleted_product_lines()
        {
            using (var phone = new AppPhone())
            {
                phone.SignIn().PickClient("Al Noor Supermarket").Do("tap Order");
                // Searching "a" lists 11 products, and Croissant appears only once.
                var found = phone.Do("tap icon:f067", "type Product a").Split('\n').Where(l => l.Contains(". Item ")).ToList();
                Assert.Equal(11, found.Count);
                Assert.Single(found, l => l.Contains("Croissant"));
                phone.Do("type Product Orange", "tap Orange Juice 1L", "type Quantity 2", "tap Save");
                var model = Model(phone);
                // Two juices give 2.5, that is 1.25 each. Tax 0.4 is 16 % of 2.5, so the total
                // with tax is 2.9.
                Assert.Equal(2.5m, model.Total);
                Assert.Equal(0.4m, model.TotalTax);
                Assert.Equal(2.9m, model.TotalWithTax);
                phone.Do("tap Orange Juice 1L", "Edit");
                Assert.Contains("== AddProductPage", phone.Screen);
                Assert.Contains("Entry Quantity = \"2\"", phone.Screen);
                // Opening a line for editing takes it out of the totals at once. Going back
                // without saving does not restore it, as the later totals show.
                Assert.Equal(0m, model.Total);
                Assert.Equal(0m, model.TotalWithTax);
                phone.Do("back", "tap icon:f067", "type Product Labneh", "type Quantity 1.5");
                // Typing in the search box does not choose a product, so both saves are refused
                // until the list item itself is tapped.
                Assert.Contains("Please choose the Product and quantity before saving", phone.Do("tap Save"));
                Assert.Contains("Please choose the Product and quantity before saving", phone.Do("ok", "type Quantity 3", "tap Save"));
                phone.Do("ok", "tap Labneh 500g", "tap Save");
                // Only the Labneh line now counts. Three of them make 4.8, and 4.992 means 0.192
                // of tax, which is 4 %. Deleting the line brings every total back to 0.
                Assert.Equal(4.8m, model.Total);
                Assert.Equal(4.992m, model.TotalWithTax);
                phone.Do("tap Labneh 500g", "Delet");
                Assert.Equal(0m, model.Total);
                Assert.Equal(0m, model.TotalTax);
                Assert.DoesNotContain("Item Labneh", phone.Screen);
            }
        }

        [Fact]
        public void Cheque_totals_follow_added_edited_and_deleted_cheques()
        {
            using (var phone = new AppPhone())
            {
                phone.VisitTo("CollectionPage").Do("type Cash Amount 50");
                // "2o0" is not a number, so the first save is refused until the amount is typed
                // again as 200.
                phone.Do("tap icon:f067", "type No. CH-1", "type Amount 2o0", "pick Bank 0");
                Assert.Contains("? ALERT \"\" \"Plese fill all fields\"", phone.Do("tap Save"));
                phone.Do("ok", "type Amount 200", "tap Save");
                phone.Do("tap icon:f067", "type No. CH-2", "type Amount 300", "pick Bank 1", "tap Save");
                var model = Model(phone);
                // Worked: the cheques 200 + 300 give Total 500, and adding the 50 cash gives
                // TotalOfMane 550.
                Assert.Equal(500m, model.Total);
                Assert.Equal(550m, model.TotalOfMane);
                phone.Do("tap CH-1", "Edit");
                Assert.Contains("Entry No. = \"CH-1\"", phone.Screen);
                Assert.Contains("Entry Amount = \"200", phone.Screen);
                // Saving the edit replaces CH-1 with CH-3 instead of adding a line: 150 + 300 =
                // 450. Deleting CH-2 then leaves 150, and 150 + 50 cash = 200.
                phone.Do("type No. CH-3", "type Amount 15o", "pick Bank 2");
                Assert.Contains("? ALERT \"\" \"Plese fill all fields\"", phone.Do("tap Save"));
                phone.Do("ok", "type Amount 150", "tap Save");
                Assert.Contains("Item CH-3", phone.Screen);
                Assert.DoesNotContain("Item CH-1", phone.Screen);
                Assert.Equal(450m, model.Total);
                phone.Do("tap CH-2", "Delet");
                Assert.Equal(150m, model.Total);
                Assert.Equal(200m, model.TotalOfMane);
            }
        }

        [Fact]
        public void Collection_save_is_refused_without_receipt_or_amount_and_for_a_used_receipt()
        {
            // Seeds receipt R-1 as already used before the phone opens.
            _office.Post("Vibrant/OnlineCollectionMaster/CreateCollection?model.Master.ArpAccount=1001&model.Master.CashAmount=5&model.Master.ManualReceiptNo=R-1&model.Master.CreatedBy=11", new MultipartFormDataContent());
            using (var phone = new AppPhone())
            {
                phone.VisitTo("CollectionPage").Do("type Cash Amount 20", "type Notes partial");
                // The save is refused three ways: no receipt number, an empty cash amount, and
                // "20x", which is not a number. Only a valid form reaches the server, which
                // answers that R-1 is taken.
                Assert.Contains("? ALERT \"\" \"Plese fill all fields\"", phone.Do("tap Save"));
                phone.Do("ok", "type Receipt No. R-1", "type Cash Amount ");
                Assert.Contains("? ALERT \"\" \"Plese fill all fields\"", phone.Do("tap Save"));
                phone.Do("ok", "type Cash Amount 20", "type Cash Amount 20x");
                Assert.Contains("? ALERT \"\" \"Plese fill all fields\"", phone.Do("tap Save"));
                phone.Do("ok", "type Cash Amount 20");
                Assert.Contains("? ALERT \"Erorr\" \"Saved Erorr Receipt number R-1 was already used\"", phone.Do("tap Save"));
            }
            // The seeded collection is still the only one, so none of the refused saves was
            // stored.
            Assert.Single(_office.Store()["Collections"]);
        }

        [Fact]
        public void Skip_needs_a_30_letter_note_or_a_recording()
        {
            using (var phone = new AppPhone())
            {
                // A 29-letter note is one short of the 30 that Skip requires.
                phone.VisitTo("CollectionPage").Do("tap Skip", "type NoteEditor " + new string('a', 29), "tap Send");
                Assert.Contains("? ALERT \"Note\" \"Please fill a full note at least 30 letters\"", phone.Screen);
                // With the offline variable set, sending fails with an error alert and the popup
                // stays open. Clearing the variable lets the same note go through, return to
                // MainPage and reset StatusPage.
                Environment.SetEnvironmentVariable("DEBTCOLLECTION_OFFLINE", "1");
                phone.Do("ok", "type NoteEditor the shop was shut & owner away", "tap Send", "ok");
                Assert.Contains("? ALERT \"Erorr\" \"Saved Erorr \"", phone.Screen);
                Environment.SetEnvironmentVariable("DEBTCOLLECTION_OFFLINE", null);
                Assert.Contains("== SkipReasonPopup", phone.Do("ok"));
                phone.Do("type NoteEditor the shop was shut & owner away", "tap Send");
                Assert.Contains("== MainPage", phone.Do("ok"));
                Assert.Equal(StatusPage.None, InfoData.StatusPage);
            }
            // The stored follow-up carries the note with a "Skip Note: " prefix.
            var skip = _office.Store()["Followups"].Last();
            Assert.Equal(509703, (int)skip["FollowupType"]);
            Assert.Equal("Skip Note: the shop was shut & owner away", ((string)skip["Notes"]).Trim());
            using (var phone = new AppPhone())
            {
                phone.SignIn().PickClient("Al Noor Supermarket").Do("tap Order", "tap Skip");
                // With the box checked, the recorder is used instead of a note. The sleep lets the
                // recording run long enough for the stop label to show on the next screen read,
                // which Do("") provides.
                phone.Do("tap " + phone.Line("CheckBox"), "tap btnReocord");
                Thread.Sleep(3500);
                Assert.Contains("Label Stop Recording...", phone.Do(""));
                phone.Do("tap btnReocord", "tap btnStop");
                Assert.Contains("Label Play Recording...", phone.Do("tap btnPlay"));
                Assert.Contains("== FllowupExpiryPage", phone.Do("tap Send", "ok"));
            }
            var recorded = _office.Store()["Followups"].Last();
            Assert.Equal(509701, (int)recorded["FollowupType"]);
            // A WAV header of 44 bytes, then 16 000 bytes a second: stopped before the 2 s silence timeout.
            Assert.InRange((int)recorded["Files"].Single()["Size"], 45, 44 + 2 * 16000 - 1);
        }

        [Fact]
        public void Statement_colours_debit_and_credit_and_answers_an_empty_range()
        {
            // The statement for this client has one debit and one credit in the chosen range.
            using (var phone = new AppPhone(gps: "31.9632,35.9304"))
            {
                phone.SignIn().PickClient("Al Amal Pharmacy").Open("Statement");
                phone.Do("pick DateFrom 2025/01/01", "tap Show", "tap Show");
                var rows = Model(phone).EditedStatementList;
                Assert.Equal(2, rows.Count);
                // A debit shows in red and a credit in green, for the amount and the running
                // balance alike. Worked: 95.750 − 40.000 = 55.750.
                Assert.Equal(("40.000", Color.Red.ToHex(), Color.Red.ToHex()), (rows[0].Amount, rows[0].ColorDr, rows[0].ColorBalance));
                Assert.Equal(("95.750", Color.Green.ToHex(), Color.Green.ToHex()), (rows[1].Amount, rows[1].ColorDr, rows[1].ColorBalance));
                Assert.Equal("55.750", rows[1].Balance);
                // A range of a single day with no entries gives the no-data alert instead of an
                // empty list.
                phone.Do("pick DateTo 2025/01/02", "pick DateFrom 2025/01/02", "tap Show");
                Assert.Contains("? ALERT \"\" \"The customer has no data in this date  \"", phone.Screen);
            }
        }

        [Fact]
        public void Summary_counts_a_day_of_cheques_only()
        {
            // Seeds a collection with no cash and one cheque of 70 on the summary day.
            _office.Post("Vibrant/OnlineCollectionMaster/CreateCollection?model.Master.ArpAccount=1002&model.Master.CashAmount=0&model.Master.ManualReceiptNo=S-2&model.Master.CreatedBy=11&model.Master.CreationDate=2026/01/05" +
                "&model.Cheques[0].ChequeNo=9&model.Cheques[0].ChequeAmount=70&model.Cheques[0].DrawerBank=1", new MultipartFormDataContent());
            using (var phone = new AppPhone())
            {
                phone.SignIn().Open("Collection Summary").Do("pick DateSummary 2026/01/05", "tap Show");
                // The summary's cheque section must list 0 and then 70 as its next two labels.
                Assert.Matches(@"Label Cheques\n\d+\. Label 0\n\d+\. Label 70", phone.Screen);
            }
        }

        [Fact]
        public void Page_stack_helpers_find_and_remove_pages_by_class_name()
        {
            using (new AppPhone())
            {
                // The helpers match pages by class name. CheckLastPage looks only at the top page,
                // and CheckIfExist looks at the whole stack.
                var stack = new NavigationPage(new ContentPage());
                stack.PushAsync(new TabbedPage()).Wait();
                stack.PushAsync(new CarouselPage()).Wait();
                var navigation = stack.Navigation;
                Assert.True(navigation.CheckIfExist("TabbedPage"));
                Assert.True(navigation.CheckLastPage("CarouselPage"));
                Assert.False(navigation.CheckLastPage("TabbedPage"));
                stack.PushAsync(new TabbedPage()).Wait();
                // With two TabbedPages on the stack, RemovePageDuplicated keeps one of them.
                // RemovePagefromStack then removes that one, leaving the root ContentPage and the
                // CarouselPage.
                navigation.RemovePageDuplicated("TabbedPage");
                Assert.Single(navigation.NavigationStack.OfType<TabbedPage>());
                navigation.RemovePagefromStack("TabbedPage");
                Assert.False(navigation.CheckIfExist("TabbedPage"));
                Assert.Equal(2, navigation.NavigationStack.Count);
            }
        }

        [Fact]
        public void No_connection_is_reported_instead_of_calling_the_server()
        {
            // With the phone offline, Login shows the connection alert instead of calling the
            // server.
            using (var phone = new AppPhone(offline: true))
            {
                phone.Do("type Email collector@example.com", "type Password pass123");
                Assert.Contains("? ALERT \"\" \"check your connection\"", phone.Do("tap Login"));
            }
        }
    }
}
