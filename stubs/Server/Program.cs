// Stand-in for the app's back office server (not the real one). Minimal APIs answering the paths
// of the app's Services/AppContent.cs under /Vibrant/OnlineCollectionMaster/, plus /Portal and,
// for tests, /Store. Answers are computed from seed.json and what was posted, held in memory.
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using BackOfficeStandIn;

var json = new JsonSerializerOptions
{
    PropertyNamingPolicy = null,
    PropertyNameCaseInsensitive = true,
    NumberHandling = JsonNumberHandling.AllowReadingFromString,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
};
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), json);
var store = new Store(seed);

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.NumberHandling = JsonNumberHandling.AllowReadingFromString;
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
});
var app = builder.Build();
var api = app.MapGroup("/Vibrant/OnlineCollectionMaster");

static string Q(HttpRequest r, string key) => r.Query[key].ToString().Trim();
static int Lang(HttpRequest r, string key) => P.Int(Q(r, key)) == 2 ? 2 : 1;
static object Result(bool ok, string message) => new { status = ok, ErorrMessage = message };
static List<T> Page<T>(IEnumerable<T> items, int page, int size = 10) => items.Skip(Math.Max(page, 0) * size).Take(size).ToList();
static bool Holds(string text, string term) => term.Length == 0 || (text ?? "").Contains(term, StringComparison.OrdinalIgnoreCase);

api.MapPost("/LoginMobile", async (HttpRequest req) =>
{
    Dictionary<string, string> body = null;
    try { body = await JsonSerializer.DeserializeAsync<Dictionary<string, JsonElement>>(req.Body, json) is { } d
            ? d.ToDictionary(kv => kv.Key, kv => kv.Value.ValueKind == JsonValueKind.String ? kv.Value.GetString() : kv.Value.ToString(), StringComparer.OrdinalIgnoreCase)
            : null; }
    catch (Exception) { }
    string email = body?.GetValueOrDefault("Email")?.Trim() ?? "", password = body?.GetValueOrDefault("Password") ?? "";
    var u = seed.Users.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase) && x.Password == password);
    if (u == null)
        return Results.Json(new { UserId = 0, UserName = (string)null, Status = false, ErorrMessage = "Wrong email or password", Privilage = (object)null });
    return Results.Json(new { u.UserId, u.UserName, Status = true, ErorrMessage = "", Privilage = new { u.GroupId, u.BranchId, u.OfficeId } });
});

api.MapGet("/FillArpAccountSearchableBySalesman", (HttpRequest r) =>
{
    var term = Q(r, "term");
    var list = seed.Accounts.Where(a => a.UserId == P.Int(Q(r, "userId")) && Holds(a.Name, term)).OrderBy(a => a.Id);
    return new { data = Page(list, P.Int(Q(r, "page"))).Select(a => new { id = a.Id, text = a.Name, a.Taxable, a.GPSLocation }) };
});

api.MapGet("/GetAllBranch", (HttpRequest r) =>
    new { data = seed.Branches.Select(b => new { b.Id, Name = Lang(r, "lang") == 2 ? b.NameA : b.NameE }) });

api.MapGet("/GetBounsProductByQty", (HttpRequest r) =>
{
    var p = seed.Products.FirstOrDefault(x => x.Id == P.Int(Q(r, "productId")));
    var qty = P.Dec(Q(r, "qty"));
    var bonus = p == null || p.BonusEvery <= 0 || qty <= 0 ? 0 : Math.Floor(qty / p.BonusEvery) * p.BonusFree;
    return new { Bouns = bonus };
});

api.MapGet("/GetCategoryAndProductByBranch", (HttpRequest r) =>
{
    int branch = P.Int(Q(r, "BranchId")), lang = Lang(r, "lang");
    return seed.Categories.Where(c => branch == 0 || c.BranchId == branch).Select(c => new
    {
        KeyName = lang == 2 ? c.NameA : c.NameE,
        _data = seed.Products.Where(p => p.CategoryId == c.Id).Select(p => new
        {
            p.Id, PRODUCT_NAME_E = p.NameE, PRODUCT_NAME_A = p.NameA, Height = 60,
            TAXABLE = p.Taxable, TAX_PERC = p.TaxPerc, SELLING_PRICE = p.SellingPrice, p.MinorPrice,
        }),
    });
});

api.MapGet("/FillBank", () => new { data = seed.Banks.Select(b => new { b.Id, b.Name }) });

api.MapGet("/FillProductsSearchable", (HttpRequest r) =>
{
    var term = Q(r, "term");
    var list = seed.Products.Where(p => Holds(p.NameE, term) || Holds(p.NameA, term)).OrderBy(p => p.Id);
    return new { data = Page(list, P.Int(Q(r, "page"))).Select(p => new { id = p.Id, text = p.NameE }) };
});

api.MapGet("/GetProductInfo", (HttpRequest r) =>
    seed.Products.FirstOrDefault(x => x.Id == P.Int(Q(r, "productId"))) is { } p
        ? Results.Json(new { p.Balance, p.Price, p.Uom, p.Tax })
        : Results.NotFound());

api.MapGet("/FillLookups", (HttpRequest r) =>
{
    int parent = P.Int(Q(r, "ConnectedBy")), lang = Lang(r, "langId");
    return new { data = seed.FollowupTypes.Where(t => t.ParentId == parent).Select(t => new { id = t.Id, text = lang == 2 ? t.NameA : t.NameE }) };
});

api.MapPost("/CreateCollection", async (HttpRequest r) =>
{
    var files = P.Files(await P.Parts(r));
    string M(string k) => Q(r, "model.Master." + k);
    var cheques = new List<Cheque>();
    var indexes = r.Query.Keys.Select(k => Regex.Match(k, @"^model\.Cheques\[(\d+)\]\.", RegexOptions.IgnoreCase))
        .Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).Distinct().Order();
    foreach (var i in indexes)
    {
        string C(string k) => Q(r, $"model.Cheques[{i}].{k}");
        cheques.Add(new Cheque(C("ChequeNo"), P.Dec(C("ChequeAmount")), C("ChequeDueDate"), P.Int(C("DrawerBank")), C("BankData")));
    }
    int user = P.Int(M("CreatedBy")), account = P.Int(M("ArpAccount"));
    decimal cash = P.Dec(M("CashAmount"));
    var receipt = M("ManualReceiptNo");
    lock (store)
    {
        if (store.Account(account) == null) return Result(false, $"Unknown client account {account}");
        if (receipt.Length > 0 && store.Collections.Any(c => c.CreatedBy == user && string.Equals(c.ManualReceiptNo, receipt, StringComparison.OrdinalIgnoreCase)))
            return Result(false, $"Receipt number {receipt} was already used");
        if (cash <= 0 && cheques.Sum(c => c.ChequeAmount) <= 0) return Result(false, "Nothing collected: no cash and no cheques");
        var day = P.Day(P.Date(M("CreationDate")) ?? DateTime.Now);
        var branch = P.Int(M("BranchId")) is > 0 and var b ? b : store.Account(account).BranchId;
        store.Collections.Add(new Collection(store.NextId(), user, P.Int(M("GroupId")), branch, P.Int(M("OfficeId")), account,
            cash, receipt, M("Receiptnotes"), M("CreationDate"), day, cheques, files));
    }
    return Result(true, "Saved successfully");
});

api.MapPost("/CreateFollowup", async (HttpRequest r) =>
{
    var files = P.Files(await P.Parts(r));
    string M(string k) => Q(r, "model." + k);
    int account = P.Int(M("ArpAccountId")), type = P.Int(M("FollowupType"));
    lock (store)
    {
        if (store.Account(account) == null) return Result(false, $"Unknown client account {account}");
        if (!seed.FollowupTypes.Any(t => t.Id == type)) return Result(false, $"Unknown follow-up type {type}");
        store.Followups.Add(new Followup(store.NextId(), P.Int(M("CreatedBy")), P.Int(M("GroupId")), P.Int(M("BranchId")), P.Int(M("OfficeId")),
            account, type, M("FollowupDate"), M("ReminderDate"), r.Query["model.Notes"].ToString(), M("CreationDate"), files));
    }
    return Result(true, "Saved successfully");
});

api.MapPost("/SaveOnlineOrder", async (HttpRequest r) =>
{
    OrderIn o = null;
    try
    {
        var text = r.ContentType?.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) == true
            ? (await P.Parts(r)).Select(p => Encoding.UTF8.GetString(p.Data)).FirstOrDefault(t => t.TrimStart().StartsWith('{'))
            : await new StreamReader(r.Body).ReadToEndAsync();
        o = JsonSerializer.Deserialize<OrderIn>(text ?? "", json);
    }
    catch (Exception) { }
    if (o == null) return Result(false, "The order could not be read");
    var lines = (o.OrderDetails ?? []).Where(l => !l.IsDeleted).ToList();
    lock (store)
    {
        if (store.Account((int)o.ArpAccountId) == null) return Result(false, $"Unknown client account {o.ArpAccountId}");
        if (lines.Count == 0) return Result(false, "The order has no lines");
        var date = P.Date(o.CreationDate) is { Year: > 1 } d ? d : DateTime.Now;
        store.Orders.Add(new Order(store.NextId(), o.BranchId > 0 ? (int)o.BranchId : store.Account((int)o.ArpAccountId).BranchId, P.Day(date), o.TotalAmount != 0 ? o.TotalAmount : lines.Sum(l => l.Total), o));
    }
    return Result(true, "Saved successfully");
});

api.MapGet("/GetStatementAccounts", (HttpRequest r) =>
{
    int account = P.Int(Q(r, "arpAccountId")), branch = P.Int(Q(r, "branchId"));
    DateTime? from = P.Date(Q(r, "dateFrom"))?.Date, to = P.Date(Q(r, "dateTo"))?.Date;
    var rows = new List<(DateTime Day, int Kind, int Id, string Type, string Voucher, string Notes, decimal Dr, decimal Cr)>();
    lock (store)
    {
        foreach (var e in seed.Entries.Where(e => e.AccountId == account && (branch == 0 || e.BranchId == branch)))
            rows.Add((P.Date(e.Date).Value.Date, 0, e.Id, e.Type, e.VoucherNo, e.Notes, e.Dr, e.Cr));
        foreach (var c in store.Collections.Where(c => c.ArpAccount == account && (branch == 0 || c.BranchId == branch)))
            rows.Add((P.Date(c.Date).Value, 1, c.Id, "Receipt", c.ManualReceiptNo.Length > 0 ? c.ManualReceiptNo : $"RC-{c.Id}",
                c.Receiptnotes.Length > 0 ? c.Receiptnotes : "Collection", 0, c.CashAmount + c.ChequesAmount));
        foreach (var o in store.Orders.Where(o => o.Posted.ArpAccountId == account && (branch == 0 || o.BranchId == branch)))
            rows.Add((P.Date(o.Date).Value, 1, o.Id, "Sales Order", $"SO-{o.Id}", string.IsNullOrEmpty(o.Posted.Notes) ? "Order" : o.Posted.Notes, o.Total, 0));
    }
    var shown = rows.Where(x => (from == null || x.Day >= from) && (to == null || x.Day <= to))
        .OrderBy(x => x.Day).ThenBy(x => x.Kind).ThenBy(x => x.Id).ToList();
    if (shown.Count == 0) return new { data = new List<object>(), Total = 99999999 };
    decimal balance = 0, total = shown.Sum(x => x.Dr - x.Cr);
    var data = shown.Select((x, i) =>
    {
        balance += x.Dr - x.Cr;
        return (object)new
        {
            ID = i + 1, TransId = x.Id, DetailId = 1, Date = P.Day(x.Day), x.Type, VoucherNo = x.Voucher, x.Notes,
            Dr = P.Money(x.Dr), Cr = P.Money(x.Cr),
            BalanceDr = P.Money(balance > 0 ? balance : 0), BalanceCr = P.Money(balance > 0 ? 0 : -balance),
            Balance = P.Money(balance), TotalBalance = P.Money(total),
        };
    }).ToList();
    return new { data, Total = data.Count };
});

api.MapGet("/GetSammaryCollection", (HttpRequest r) =>
{
    var day = P.Date(Q(r, "dateFilter")) is { } d ? P.Day(d) : "";
    int user = P.Int(Q(r, "userId"));
    lock (store)
    {
        var mine = store.Collections.Where(c => c.CreatedBy == user && c.Date == day).ToList();
        return new { cash = mine.Sum(c => c.CashAmount), Cheques = mine.Sum(c => c.ChequesAmount) };
    }
});

api.MapGet("/GetListFollowupByUserAndDate", (HttpRequest r) =>
{
    var day = P.Date(Q(r, "date"))?.Date;
    int user = P.Int(Q(r, "userId")), lang = Lang(r, "langId");
    lock (store)
        return store.Followups.Where(f => f.CreatedBy == user && day != null && P.Date(f.ReminderDate)?.Date == day).Select(f => new
        {
            f.Id, f.ArpAccountId, ArpAccountName = store.Account(f.ArpAccountId)?.Name, f.FollowupType,
            FollowupTypeString = seed.FollowupTypes.Where(t => t.Id == f.FollowupType).Select(t => lang == 2 ? t.NameA : t.NameE).FirstOrDefault(),
            ReminderDateString = P.Day(P.Date(f.ReminderDate).Value), f.Notes,
        }).ToList();
});

app.MapGet("/Portal", () =>
{
    var e = (string s) => WebUtility.HtmlEncode(s);
    var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Back office portal</title></head><body>")
        .Append("<h1>Back office portal</h1><p>Stand-in for the back office server, not the real one.</p><h2>Branches</h2><ul>");
    foreach (var b in seed.Branches) html.Append($"<li>{e(b.NameE)} / {e(b.NameA)}</li>");
    lock (store)
        html.Append($"</ul><h2>Posted since start</h2><p>Receipts: {store.Collections.Count}, orders: {store.Orders.Count}, follow-ups: {store.Followups.Count}</p>");
    return Results.Content(html.Append("</body></html>").ToString(), "text/html; charset=utf-8");
});

app.MapGet("/Store", () => { lock (store) return Results.Json(new { store.Collections, store.Followups, store.Orders }, json); });
app.MapDelete("/Store", () => { lock (store) store.Clear(); return Results.Ok(); });

app.Run();
