// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had: the start.
using System.Runtime.CompilerServices;
using CY.Veri;

namespace CY.Arayuz;

public static class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args) =>
        args.Length > 0 && args[0] == "--test" ? throw new NotImplementedException() : Masaustunde(sektor, args);

    public static Uygulama Hazirla(ArayuzSektoru sektor, string yol, bool yoneticiIleGir = true) => throw new NotImplementedException();

    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Masaustunde(ArayuzSektoru sektor, string[] args) => Masaustu.Calistir(sektor, args);
}
