namespace MiriLia.NsModules.Db;

/// <summary>Cursor direction on a plot; the Italian, English and short spellings are aliases.</summary>
public enum CursorType
{
    Verticale,
    Vertical = Verticale,
    V = Verticale,
    Orizzontale,
    Horizontal = Orizzontale,
    Time,
    XFrequency,
    SpectralTriangular,
}
