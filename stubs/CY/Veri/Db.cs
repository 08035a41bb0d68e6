// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had: the database.
namespace CY.Veri;

public sealed class Db
{
    public Db(string yol) => throw new NotImplementedException();
    public string Yol { get; } = "";
    public long DegerTam(string sql, params object?[] p) => throw new NotImplementedException();
    public string? DegerMetin(string sql, params object?[] p) => throw new NotImplementedException();
    public decimal DegerOndalik(string sql, params object?[] p) => throw new NotImplementedException();
    public Kayit? Satir(string sql, params object?[] p) => throw new NotImplementedException();
    public List<Kayit> Satirlar(string sql, params object?[] p) => throw new NotImplementedException();
    public int Calistir(string sql, params object?[] p) => throw new NotImplementedException();
    public void Islem(Action f) => throw new NotImplementedException();
}
