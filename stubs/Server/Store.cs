// Stand-in for the app's back office server (not the real one): the seed it starts from, the
// in-memory store of what was posted, and tolerant parsing of values as the app writes them.
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace BackOfficeStandIn;

public record User(int UserId, string UserName, string Email, string Password, int GroupId, int BranchId, int OfficeId);
public record Branch(int Id, string NameE, string NameA);
public record Bank(int Id, string Name);
public record Account(int Id, string Name, int UserId, int BranchId, int Taxable, string GPSLocation);
public record Category(int Id, int BranchId, string NameE, string NameA);
public record Product(int Id, int CategoryId, string NameE, string NameA, bool Taxable, decimal? TaxPerc,
    decimal? SellingPrice, decimal? MinorPrice, decimal Balance, string Uom, int BonusEvery, int BonusFree)
{
    public decimal Price => SellingPrice > 0 ? SellingPrice.Value : MinorPrice ?? 0;
    public decimal Tax => Taxable ? TaxPerc ?? 0 : 0;
}
public record FollowupType(int Id, int ParentId, string NameE, string NameA);
public record Entry(int Id, int AccountId, int BranchId, string Date, string Type, string VoucherNo, string Notes, decimal Dr, decimal Cr);

public class Seed
{
    public List<User> Users { get; set; } = [];
    public List<Branch> Branches { get; set; } = [];
    public List<Bank> Banks { get; set; } = [];
    public List<Account> Accounts { get; set; } = [];
    public List<Category> Categories { get; set; } = [];
    public List<Product> Products { get; set; } = [];
    public List<FollowupType> FollowupTypes { get; set; } = [];
    public List<Entry> Entries { get; set; } = [];
}

public record StoredFile(string Field, string FileName, long Size);
public record Cheque(string ChequeNo, decimal ChequeAmount, string ChequeDueDate, int DrawerBank, string BankData);
public record Collection(int Id, int CreatedBy, int GroupId, int BranchId, int OfficeId, int ArpAccount, decimal CashAmount,
    string ManualReceiptNo, string Receiptnotes, string CreationDate, string Date, List<Cheque> Cheques, List<StoredFile> Files)
{
    public decimal ChequesAmount => Cheques.Sum(c => c.ChequeAmount);
}
public record Followup(int Id, int CreatedBy, int GroupId, int BranchId, int OfficeId, int ArpAccountId, int FollowupType,
    string FollowupDate, string ReminderDate, string Notes, string CreationDate, List<StoredFile> Files);

public class OrderLine
{
    public long Product { get; set; }
    public decimal Qty { get; set; }
    public decimal Price { get; set; }
    public decimal Balance { get; set; }
    public bool IsDeleted { get; set; }
    public decimal Tax { get; set; }
    public decimal Total { get; set; }
    public string OrderNote { get; set; }
}
public class OrderIn
{
    public long GroupId { get; set; }
    public long BranchId { get; set; }
    public long OfficeId { get; set; }
    public long ArpAccountId { get; set; }
    public long CreatedBy { get; set; }
    public string CreationDate { get; set; }
    public string Notes { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public decimal TotalAmount { get; set; }
    public JsonElement? BranchIdFilter { get; set; }
    public int NotWalk { get; set; }
    public List<OrderLine> OrderDetails { get; set; }
}
public record Order(int Id, int BranchId, string Date, decimal Total, OrderIn Posted);

public class Store
{
    public Seed Seed { get; }
    public List<Collection> Collections { get; } = [];
    public List<Followup> Followups { get; } = [];
    public List<Order> Orders { get; } = [];
    int lastId;
    public Store(Seed seed) => Seed = seed;
    public int NextId() => ++lastId;
    public Account Account(int id) => Seed.Accounts.FirstOrDefault(a => a.Id == id);
    public void Clear() { Collections.Clear(); Followups.Clear(); Orders.Clear(); }
}

public static class P
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] DateFormats = ["yyyy/MM/dd", "yyyy/MM/dd HH:mm", "yyyy/MM/dd HH:mm:ss", "MM/dd/yyyy HH:mm:ss",
        "MM/dd/yyyy hh:mm:ss tt", "MM/dd/yyyy HH:mm", "MM/dd/yyyy", "yyyy/M/d", "yyyy/M/d H:mm", "yyyy/M/d H:mm:ss", "M/d/yyyy H:mm:ss", "M/d/yyyy"];

    public static decimal Dec(string s)
    {
        s = (s ?? "").Trim();
        if (decimal.TryParse(s, NumberStyles.Number, Inv, out var d)) return d;
        return decimal.TryParse(s.Replace(',', '.'), NumberStyles.Number, Inv, out d) ? d : 0;
    }
    public static int Int(string s) => (int)Math.Truncate(Math.Clamp(Dec(s), int.MinValue, int.MaxValue));

    /// <summary>Reads yyyy/MM/dd[ HH:mm[:ss]], MM/dd/yyyy HH:mm:ss or ISO text; the clock time as written.</summary>
    public static DateTime? Date(string s)
    {
        s = (s ?? "").Trim();
        if (s.Length == 0) return null;
        foreach (var t in new[] { s, s.Replace('-', '/').Replace('.', '/') })
            if (DateTime.TryParseExact(t, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        if (DateTimeOffset.TryParse(s, Inv, DateTimeStyles.AssumeLocal, out var o)) return o.DateTime;
        return null;
    }
    public static string Day(DateTime d) => d.ToString("yyyy/MM/dd", Inv);
    public static string Money(decimal d) => d.ToString("0.000", Inv);

    /// <summary>Boundary as sent, quoted or not; spaces, '/' and ':' allowed.</summary>
    static string Boundary(string contentType)
    {
        var ct = contentType ?? "";
        var i = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (i < 0) return null;
        var b = ct[(i + 9)..];
        if (b.StartsWith('"')) { b = b[1..]; var e = b.IndexOf('"'); return e < 0 ? b : b[..e]; }
        var semi = b.IndexOf(';');
        return (semi < 0 ? b : b[..semi]).Trim();
    }

    /// <summary>The multipart sections of the body as (field, file name, bytes); any read error ends the list.</summary>
    public static async Task<List<(string Field, string FileName, byte[] Data, string ContentType)>> Parts(HttpRequest req)
    {
        var parts = new List<(string, string, byte[], string)>();
        var boundary = Boundary(req.ContentType);
        if (string.IsNullOrEmpty(boundary)) return parts;
        try
        {
            var reader = new MultipartReader(boundary, req.Body);
            for (var s = await reader.ReadNextSectionAsync(); s != null; s = await reader.ReadNextSectionAsync())
            {
                using var ms = new MemoryStream();
                await s.Body.CopyToAsync(ms);
                ContentDispositionHeaderValue.TryParse(s.ContentDisposition, out var cd);
                var name = HeaderUtilities.RemoveQuotes(cd?.Name ?? "").ToString();
                var file = HeaderUtilities.RemoveQuotes(cd?.FileNameStar.HasValue == true ? cd.FileNameStar : cd?.FileName ?? "").ToString();
                if (cd == null && ms.Length == 0 && s.ContentType == null) continue;
                parts.Add((name, file, ms.ToArray(), s.ContentType));
            }
        }
        catch (Exception) { }
        return parts;
    }

    public static List<StoredFile> Files(IEnumerable<(string Field, string FileName, byte[] Data, string ContentType)> parts) =>
        parts.Where(p => p.FileName.Length > 0 || p.Field.StartsWith("Attachment", StringComparison.OrdinalIgnoreCase))
             .Select(p => new StoredFile(p.Field, p.FileName, p.Data.LongLength)).ToList();
}
