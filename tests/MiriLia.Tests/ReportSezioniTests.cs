/*
 * Each Aggiungi call on a ReportTemplate returns a placeholder numbered per kind, so a second LDEN
 * table becomes LDEN_2 while the other kinds start at 1. GetField then returns, for each
 * placeholder, what was added under it: a wrapper holding the bytes, the type and the caption, or
 * the bare byte array for a generic table.
 */
using MiriLia.NsModules.Legacy;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The tables that the environment program's screens add to the report (their "add to report" button) come back
/// from ReportTemplate.GetField under the placeholders they were given.
/// </summary>
public class ReportSezioniTests
{
    [Fact]
    public void TablesAddedToTheReportAnswerTheirPlaceholders()
    {
        var sezione = new ReportTemplate();
        // Each array holds one different byte, so every returned object can be matched to its own
        // input.
        byte[] lden1 = [1], lden2 = [2], periodo = [3], laeqTr = [4], tabella = [5];

        Assert.Equal("[[LDEN_1]]", sezione.AggiungiLden(lden1, "LAeq"));
        Assert.Equal("[[LDEN_2]]", sezione.AggiungiLden(lden2, "LAF"));
        Assert.Equal("[[MAXNOISE_PERIOD_1]]", sezione.AggiungiPeriodoMaggiorRumore(periodo, "LAeq"));
        Assert.Equal("[[LAEQTR_1_table]]", sezione.AggiungiLAeqTR(laeqTr, "LAeq,TR"));
        Assert.Equal("[[TABLE_1]]", sezione.AggiungiTabella(tabella));

        // The out values are discarded; only the returned object is checked.
        var secondo = Assert.IsType<LegacyObjectTable>(sezione.GetField("[[LDEN_2]]", out _, out _, out _));
        Assert.Equal((lden2, ObjTableType.Html, "LAF"), (secondo.Tabella, secondo.Type, secondo.Didascalia));
        Assert.Equal(ObjTableType.Excel, Assert.IsType<LegacyObjectTable>(sezione.GetField("[[MAXNOISE_PERIOD_1]]", out _, out _, out _)).Type);
        // Assert.Same checks that a generic table comes back as the very array that was added,
        // with no wrapper.
        Assert.Same(tabella, sezione.GetField("[[TABLE_1]]", out _, out _, out _));
        var tr = Assert.IsType<LegacyReportLAeqTR>(sezione.GetField("[[LAEQTR_1_table]]", out _, out _, out _));
        Assert.Equal((laeqTr, ReportLaeqTrType.Tabella), (tr.ExcelLaeqTr, tr.Type));
    }
}
