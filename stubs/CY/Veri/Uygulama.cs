// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had: the application's data side.
namespace CY.Veri;

public sealed class Uygulama
{
    public Uygulama(string dbYolu) => throw new NotImplementedException();
    public string Klasor { get; } = "";
    public CY.Arayuz.Davranis Davranis { get; } = new();
    public Katalog Katalog { get; private set; } = new();
    public Db Db { get; } = null!;
    public Kimlik Kimlik { get; } = new();
    public event Action<string, string>? Bildirim;
    public void KatalogYukle(string json) => throw new NotImplementedException();
    public void Bildir(string tur, string mesaj) => Bildirim?.Invoke(tur, mesaj);
    public List<Kayit> Listele(string varlik, Kosul? kosul = null, string? sira = null, int? limit = null, int ofset = 0) => throw new NotImplementedException();
    public int Say(string varlik, Kosul? kosul = null) => throw new NotImplementedException();
    public Kayit? Bul(string varlik, long id) => throw new NotImplementedException();
    public List<Kayit> Kalemler(string varlik, long id) => throw new NotImplementedException();
    public long Kaydet(string varlik, Kayit deger, long? degerKimlik = null, IReadOnlyList<Kayit>? yan = null, KaydetSecenek? s = null) => throw new NotImplementedException();
    public void Sil(string varlik, long id) => throw new NotImplementedException();
    public void SanalEkle(string varlik, Kayit k) => throw new NotImplementedException();
    public void VarsayilanlariUygula(string varlik, Kayit k) => throw new NotImplementedException();
    public string GorunumAdi(string varlik, long id) => throw new NotImplementedException();
    public string Goster(string varlik, string alan, object? deger) => throw new NotImplementedException();
    public CY.Veri.Varlik Varlik(string ad) => throw new NotImplementedException();
    public string Ayar(string ad) => throw new NotImplementedException();
    public void AyarYaz(string ad, string? deger) => throw new NotImplementedException();
    public object? SektorAyar(string ad, object? varsayilan) => throw new NotImplementedException();
    public void Dogrula(bool kosul, string mesaj) { if (!kosul) throw new Hata(mesaj); }
    public long KullaniciOlustur(string ad, string eposta, string parola, string rol) => throw new NotImplementedException();
    public string KullaniciAdi(long id) => throw new NotImplementedException();
    public bool Gir(string eposta, string parola) => throw new NotImplementedException();
    public void Gir(long kullaniciId) => throw new NotImplementedException();
}
