/*
 * Passes a new HasDefterSektoru and the command-line arguments to Baslat.Calistir, returning its
 * result as the process exit code.
 */
using System;
using CY.Arayuz;
using CY.Veri;

namespace HasDefter;

public static class Giris
{
    [STAThread]
    public static int Main(string[] args)
    {
        return Baslat.Calistir(new HasDefterSektoru(), args);
    }
}
