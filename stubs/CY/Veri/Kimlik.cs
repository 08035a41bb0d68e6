// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had: the signed-in user.
namespace CY.Veri;

public sealed class Kimlik
{
    public Kayit? Kullanici { get; internal set; }
    public string Rol => throw new NotImplementedException();
    public bool Izin(string varlik, string islem) => throw new NotImplementedException();
}
