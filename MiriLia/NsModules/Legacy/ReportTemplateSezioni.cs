using MiriLia.NsUtility;

namespace MiriLia.NsModules.Legacy;

/// <summary>
/// The tables that the analysis screens add to a report section (their "add to report" button), each under
/// the next placeholder of its kind, numbered from 1, which the Word template names (ReportTemplate.GetField).
/// </summary>
public static class ReportTemplateSezioni
{
    /// <summary>The Lden table (HTML, as LdenControl exports it) under [[LDEN_n]]; returns the placeholder.</summary>
    public static string AggiungiLden(this ReportTemplate sezione, byte[] tabella, string didascalia) =>
        Aggiungi(sezione.Lden, ReportTemplate.PREFIX_TAG_LDEN, new LegacyObjectTable { Type = ObjTableType.Html, Tabella = tabella, Didascalia = didascalia });

    /// <summary>The most disturbing periods (a spreadsheet) under [[MAXNOISE_PERIOD_n]]; returns the placeholder.</summary>
    public static string AggiungiPeriodoMaggiorRumore(this ReportTemplate sezione, byte[] tabella, string didascalia) =>
        Aggiungi(sezione.PeriodoMaggiorRumore, ReportTemplate.PREFIX_TAG_PERIODOMAGGIORRUMORE, new LegacyObjectTable { Type = ObjTableType.Excel, Tabella = tabella, Didascalia = didascalia });

    /// <summary>The LAeq,TR table of the events screen (a spreadsheet) under [[LAEQTR_n_table]]; returns the placeholder.</summary>
    public static string AggiungiLAeqTR(this ReportTemplate sezione, byte[] tabella, string nome)
    {
        var key = (sezione.LAeqTR.Count + 1).ToString();
        sezione.LAeqTR[key] = new LegacyReportLAeqTR { Id = key, Name = nome, ExcelLaeqTr = tabella, ExcelLaeqTrName = nome, Type = ReportLaeqTrType.Tabella };
        return $"[[{ReportTemplate.PREFIX_TAG_LAEQTR}{key}_table]]";
    }

    /// <summary>A table of a screen (a spreadsheet) under [[TABLE_n]]; returns the placeholder.</summary>
    public static string AggiungiTabella(this ReportTemplate sezione, byte[] tabella)
    {
        var tag = $"[[{ReportTemplate.PREFIX_TAG_TABLE}{sezione.TabelleExcel.Count + 1}]]";
        sezione.TabelleExcel[tag] = tabella;
        return tag;
    }

    /// <summary>The picture of a view's plot under [[GRAPHIC_n]]; returns the placeholder.</summary>
    public static string AggiungiGrafico(this ReportTemplate sezione, System.Drawing.Bitmap grafico, string didascalia)
    {
        var tag = $"[[{ReportTemplate.PREFIX_TAG_GRAFICO}{sezione.Grafici.Count + 1}]]";
        sezione.Grafici[tag] = [new LegacyReportGrafico { Bitmap = grafico, Didascalia = didascalia }];
        return tag;
    }

    private static string Aggiungi(Dictionary<string, LegacyObjectTable> tabelle, string prefisso, LegacyObjectTable tabella)
    {
        var tag = $"[[{prefisso}{tabelle.Count + 1}]]";
        tabelle[tag] = tabella;
        return tag;
    }
}
