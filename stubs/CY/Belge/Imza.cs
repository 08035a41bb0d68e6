// Stand-in for the maker's framework (CY.Belge), which is not in the repository and cannot be had.
namespace CY.Belge;

/// <summary>A signature place: its heading, the name under it and an optional caption on the line.</summary>
public sealed record Imza(string Baslik, string Ad, string? Aciklama = null);
