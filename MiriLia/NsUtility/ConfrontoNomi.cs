using System.Text.RegularExpressions;

namespace MiriLia.NsUtility;

/// <summary>The order of names that end in a number, as the default names of the projects do (Building_9 before Building_10).</summary>
public static class ConfrontoNomi
{
    /// <summary>Compares two names, the numbers in them by their value.</summary>
    public static int Confronta(string a, string b) => string.CompareOrdinal(Chiave(a), Chiave(b));

    private static string Chiave(string nome) => nome == null ? null : Regex.Replace(nome, @"\d+", m => m.Value.PadLeft(20, '0'));
}
