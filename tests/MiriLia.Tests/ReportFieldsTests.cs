/*
 * Checks how the report template classes turn "[[name]]" placeholders into values for the Word
 * reports. Field wraps a bare name in the double brackets and keeps only the background colour
 * that GetField reports. PartitionReport builds a fresh report with one unit, one partition and
 * two indexes under the "Total" position. The tests cover scalar fields, table columns returned as
 * cell lists with their column index and table name, band values read one per call, level colours,
 * and every placeholder found in the shipped template files.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using MiriLia.NsModules.Legacy;
using SolvoDor;

namespace MiriLia.Tests;

/// <summary>
/// The fields of the Word report templates, answered by ReportTemplate, ReportTemplateGeneral and ReportTemplateInsulation.
/// </summary>
public class ReportFieldsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test runs with the invariant culture and
    /// strings such as "-1.5 dB" or "-3.0" do not depend on the machine's culture.
    /// </summary>
    public ReportFieldsTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    /// <summary>
    /// The third out argument of GetField is the flag that the last test reads to tell a general
    /// field from a report field; here it and the second out are discarded.
    /// </summary>
    static object Field(ReportTemplate report, string name, out WdColor background) =>
        report.GetField("[[" + name + "]]", out background, out _, out _);

    /// <summary>
    /// Each call builds a new report, so a test that changes it, as the null standard's index test
    /// does, leaves the others untouched.
    /// </summary>
    static ReportTemplateInsulation PartitionReport() => new ReportTemplateInsulation
    {
        Unit = new LegacyUnitReview { Name = "A1", Floor = 2 },
        Partition = new LegacyPartition
        {
            Name = "Parete A1-A2",
            ReceiverRoomVolume = 48.5,
            NormativaIndex = new LegacyIndex { Name = "R'w" },
            Indexes =
            {
                ["Total"] = new()
                {
                    ["R'w"] = new LegacyIndex
                    {
                        Name = "R'w", Value = 52, ValueC = -1, ValueC_50_3150 = -1.5, ValueCtr_50_3150 = null,
                        Bands = ["125", "250", "500"], BandsValues = [40, 45, 50], BandShiftedReferences = [43, 46, 49],
                    },
                    ["DnT,w"] = new LegacyIndex { Name = "DnT,w", Value = 54 },
                },
            },
        },
        PositionName = "Total",
    };

    [Theory]
    [InlineData("unit_floor", 2)]
    [InlineData("partition_name", "Parete A1-A2")]
    [InlineData("partition_receiver_vol", 48.5)]
    [InlineData("index_value", 52.0)]
    [InlineData("normativa_index_valc", -1.0)]
    [InlineData("normativa_index_valc_50_3150", "-1.5 dB")]
    [InlineData("normativa_index_valctr_50_3150", "N/A")]
    public void PartitionReport_AnswersUnitPartitionAndIndexFields(string name, object expected)
    {
        // Assert.Equal compares boxed objects, so the value's type matters: the floor must come
        // back as int 2, the index value as double 52.0, and a null Ctr as the string "N/A".
        Assert.Equal(expected, Field(PartitionReport(), name, out _));
    }

    /// <summary>A partition whose reviewed indexes miss the standard's one has no NormativaIndex (IsolationReportPreviewVM).</summary>
    [Fact]
    public void PartitionReport_WithoutTheStandardsIndex_AnswersTheOtherFields()
    {
        var report = PartitionReport();
        report.Partition.NormativaIndex = null;

        Assert.Equal("A1", Field(report, "unit_name", out _));
        Assert.Null(Field(report, "normativa_index", out _));
    }

    [Fact]
    public void PartitionReport_FillsIndexTablesByColumn()
    {
        var report = PartitionReport();

        var names = Assert.IsType<List<TableCell>>(Field(report, "index_name_t", out _));
        Assert.Equal(["R'w", "DnT,w"], names.Select(c => c.Value));
        Assert.All(names, c => Assert.Equal((1, "TableIndexReview"), (c.ColIndex, c.TableName)));

        // per band: measured minus shifted reference, 40-43, 45-46, 50-49
        var differences = Assert.IsType<List<TableCell>>(Field(report, "index_band_difference", out _));
        // Each difference is formatted with one decimal, for example 40 - 43 gives "-3.0".
        Assert.Equal(["-3.0", "-1.0", "1.0"], differences.Select(c => c.Value));
        Assert.All(differences, c => Assert.Equal((5, "table_index_perband"), (c.ColIndex, c.TableName)));
        // The short table's values and shifted reference stand in columns of their own.
        Assert.NotEqual(((List<TableCell>)Field(report, "index_band_value_short", out _))[0].ColIndex, ((List<TableCell>)Field(report, "index_band_shiftref_short", out _))[0].ColIndex);
    }

    [Fact]
    public void EquipmentReport_AnswersLevelsAndSuccessiveBandValues()
    {
        var report = new ReportTemplateInsulation
        {
            Equipment = new LegacyEquipment { Name = "Ascensore", LAeq = 31.2, LxyValues = [28.1, double.NaN] },
        };

        Assert.Equal(31.2, Field(report, "laeq", out _));
        Assert.Equal("Ascensore", Field(report, "partition_name", out _));
        // The same field name is read twice on purpose: each call returns the next entry of
        // LxyValues, so the NaN in second place comes out as "N/A", and swapping these two asserts
        // would fail.
        Assert.Equal(28.1, Field(report, "index_band_value_fixed", out _));
        Assert.Equal("N/A", Field(report, "index_band_value_fixed", out _));
    }

    [Theory]
    [InlineData("LAeq", 55.3, WdColor.wdColorRed)]
    [InlineData("LA", 52.1, WdColor.wdColorGreen)]
    [InlineData("LC", 60.4, WdColor.wdColorAutomatic)]
    public void EnvironmentalLevels_FillTheMixedCaseFields(string name, double expected, WdColor expectedBackground)
    {
        var report = new ReportTemplate();
        report.LivelliAmbientali[0] = new LegacyReportLivelloAmbientale
        {
            LAeq = 55.3, LA = 52.1, LC = 60.4, EmissionThresholdOver = true, InputThresholdOver = false,
        };

        // EmissionThresholdOver true gives LAeq a red background, InputThresholdOver false gives
        // LA green, and LC has no threshold colour, so it stays automatic.
        Assert.Equal(expected, Field(report, name, out WdColor background));
        Assert.Equal(expectedBackground, background);
    }

    [Theory]
    [InlineData("NsInsulationBase")]
    [InlineData("NsEquipment16032Base")]
    [InlineData("NsEquipment10052Base")]
    public void ShippedTemplates_HoldOnlyFieldsThatTheReportAnswers(string template)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "NsIsolation", "export"))) dir = dir.Parent;
        string text = File.ReadAllText(Path.Combine(dir.FullName, "NsIsolation", "export", template));
        // Equipment templates get eight zero band values so that each band field has a value to
        // return.
        var report = template == "NsInsulationBase" ? PartitionReport() : new ReportTemplateInsulation
        {
            Unit = new LegacyUnitReview(),
            Equipment = new LegacyEquipment { LxyValues = new double[8] },
        };

        // as ExportManager fills them: the general fields first, then the report's; without a chart the plots are emptied
        var unanswered = Regex.Matches(text, @"\[\[(\w+)\]\]").Select(m => m.Groups[1].Value).Distinct()
            .Where(name => !name.EndsWith("plot"))
            .Where(name =>
            {
                new ReportTemplateGeneral().GetField("[[" + name + "]]", out _, out _, out bool notGeneral);
                // A name counts as unanswered only when the general template marks it as not its
                // own and the report also returns null for it; names ending in "plot" are left out
                // above.
                return notGeneral && Field(report, name, out _) == null;
            });
        Assert.Empty(unanswered);
    }
}
