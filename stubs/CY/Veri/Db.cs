// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had:
// the database, one open SQLite connection. The given SQL keeps its backtick names and `?`
// placeholders; each `?` is bound in order as a named parameter.
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

public sealed class Db : IDisposable
{
    readonly SqliteConnection baglanti;
    SqliteTransaction? islem;
    int derinlik;

    public Db(string yol)
    {
        baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = yol }.ToString());
        baglanti.Open();
    }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger(sql, p));
    public string? DegerMetin(string sql, params object?[] p) => Deger(sql, p) is { } d ? Cevir.Metin(d) : null;
    public decimal DegerOndalik(string sql, params object?[] p) => Cevir.Ondalik(Deger(sql, p));
    public Kayit? Satir(string sql, params object?[] p) => Satirlar(sql, p).FirstOrDefault();

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        using var komut = Komut(sql, p);
        using var okuyucu = komut.ExecuteReader();
        var liste = new List<Kayit>();
        while (okuyucu.Read())
        {
            var k = new Kayit();
            for (int i = 0; i < okuyucu.FieldCount; i++) k[okuyucu.GetName(i)] = Oku(okuyucu.GetValue(i));
            liste.Add(k);
        }
        return liste;
    }

    public int Calistir(string sql, params object?[] p)
    {
        using var komut = Komut(sql, p);
        return komut.ExecuteNonQuery();
    }

    /// <summary>Runs f in one transaction; a nested call joins the outer one (as a savepoint).
    /// An exception rolls back and is rethrown.</summary>
    public void Islem(Action f)
    {
        if (islem is not null)
        {
            string ad = "n" + ++derinlik;
            islem.Save(ad);
            try { f(); islem.Release(ad); }
            catch { islem.Rollback(ad); islem.Release(ad); throw; }
            finally { derinlik--; }
            return;
        }
        islem = baglanti.BeginTransaction();
        try { f(); islem.Commit(); }
        catch { islem.Rollback(); throw; }
        finally { islem.Dispose(); islem = null; }
    }

    public void Dispose() => baglanti.Dispose();

    object? Deger(string sql, object?[] p)
    {
        using var komut = Komut(sql, p);
        return Oku(komut.ExecuteScalar());
    }

    SqliteCommand Komut(string sql, object?[] p)
    {
        var komut = baglanti.CreateCommand();
        komut.Transaction = islem;
        // Each `?` outside quotes becomes @p0, @p1, ...
        var yeni = new StringBuilder(sql.Length + 8);
        char? tirnak = null;
        int n = 0;
        foreach (char c in sql)
        {
            if (tirnak is null && c is '\'' or '"' or '`') tirnak = c;
            else if (c == tirnak) tirnak = null;
            if (c == '?' && tirnak is null) yeni.Append("@p").Append(n++);
            else yeni.Append(c);
        }
        komut.CommandText = yeni.ToString();
        for (int i = 0; i < p.Length; i++) komut.Parameters.AddWithValue("@p" + i, Yaz(p[i]));
        return komut;
    }

    /// <summary>A value as SQLite stores it: decimals as REAL, flags as 0/1, dates as text.</summary>
    internal static object Yaz(object? x) => x switch
    {
        null => DBNull.Value,
        bool b => b ? 1L : 0L,
        decimal d => (double)d,
        int or short or byte or uint => Convert.ToInt64(x),
        DateTime t => Cevir.Metin(t),
        Enum e => e.ToString(),
        _ => x,
    };

    static object? Oku(object? x) => x switch
    {
        null or DBNull => null,
        double d => double.IsFinite(d) ? Convert.ToDecimal(d) : 0m,
        _ => x,
    };
}
