/*
 * Resolves the field names of an insulation report template into the values that fill them. Each
 * name goes first to the base template, and only a null answer reaches the switch here. The switch
 * reads the Unit, Partition and Equipment objects, the PositionName key and the IndexIndex cursor.
 * It returns plain values for single fields, lists of TableCell for review and per-band tables,
 * and one-item chart lists for plots. Those properties must be set before fields are resolved.
 * Resolving the fixed band value field also advances a cursor stored on Equipment, so that field's
 * results depend on how many times it was resolved before.
 */
using MiriLia.NsModules.Legacy;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoDor
{
    /// <summary>
    /// Supplies values for the fields of an insulation report template, reading from the current
    /// unit, partition or equipment and the selected source position.
    /// </summary>
    public class ReportTemplateInsulation : ReportTemplate
    {
        /// <summary>
        /// Key into Partition.Indexes for the position being reported. The empty default is used as
        /// a key as it stands, so until it is set, the normativa fields only find an index if the
        /// dictionary has such a key, and the Indexes[...] lookups throw and are logged.
        /// </summary>
        public string PositionName { get; set; } = string.Empty;

        /// <summary>
        /// Each constant is compared with lowFieldName in the switch, so a constant only ever
        /// matches if it is written in lower case.
        /// </summary>
        public const string FIELD_UNIT_NAME = "unit_name";
        public const string FIELD_UNIT_DESCRIPTION = "unit_description";
        public const string FIELD_UNIT_FLOOR = "unit_floor";
        public const string FIELD_UNIT_FLOORPLAN = "unit_floor_plan";
        public const string FIELD_PARTITION_NAME = "partition_name";
        public const string FIELD_PARTITION_DESC = "partition_description";
        public const string FIELD_PARTITION_SOURCE = "partition_source";
        public const string FIELD_PARTITION_RECEIVER = "partition_receiver";
        public const string FIELD_PARTITION_RECEIVER_VOL = "partition_receiver_vol";
        public const string FIELD_PARTITION_AREA = "partition_area";
        public const string FIELD_PARTITION_TYPE = "partition_type";
        public const string FIELD_SOURCE_POSITION = "source_position";
        public const string FIELD_UNIT_CLASS = "unit_class";

        /// <summary>
        /// Single-index fields: each returns one property of the index at position IndexIndex,
        /// unformatted.
        /// </summary>
        public const string FIELD_INDEX_NAME = "index_name";
        public const string FIELD_INDEX_DESC = "index_desc";
        public const string FIELD_INDEX_VALUE = "index_value";
        public const string FIELD_INDEX_VALC = "index_valc";
        public const string FIELD_INDEX_VALCTR = "index_valctr";

        /// <summary>
        /// The _t suffix marks the table forms of the index fields; they return TableCell lists for
        /// the review table rather than one value.
        /// </summary>
        public const string FIELD_INDEXTABLE_NAME = "index_name_t";
        public const string FIELD_INDEXTABLE_DESC = "index_desc_t";
        public const string FIELD_INDEXTABLE_VALUE = "index_value_t";
        public const string FIELD_INDEXTABLE_VALC = "index_valc_t";
        public const string FIELD_INDEXTABLE_VALCTR = "index_valctr_t";

        /// <summary>
        /// Per-band fields return one TableCell per band for the index at IndexIndex, except
        /// index_band_value_fixed, which walks Equipment values instead.
        /// </summary>
        public const string FIELD_INDEX_BANDNAME = "index_band_name";
        public const string FIELD_INDEX_BANDVALUE = "index_band_value";
        public const string FIELD_INDEX_BANDREF = "index_band_ref";
        public const string FIELD_INDEX_BANDSHIFTREF = "index_band_shiftref";
        public const string FIELD_INDEX_DIFFERENCE = "index_band_difference";
        public const string FIELD_INDEX_BANDNAME_SHORT = "index_band_name_short";
        public const string FIELD_INDEX_BANDSHIFTREF_SHORT = "index_band_shiftref_short";
        public const string FIELD_INDEX_BANDVALUE_SHORT = "index_band_value_short";
        public const string FIELD_INDEX_PLOT = "index_plot";
        /// <summary>
        /// Used only as the tableName given to TableCell, never as a case label, so its mixed case
        /// has no effect on matching; the same holds for the two per-band table names below.
        /// </summary>
        public const string FIELD_INDEX_REVIEW = "TableIndexReview";
        public const string FIELD_INDEX_PERBAND = "table_index_perband";
        public const string FIELD_INDEX_PERBAND_SHORT = "table_index_perband_short";
        /// <summary>
        /// These two fill columns 5 and 6 of the same review table as the _t fields.
        /// </summary>
        public const string FIELD_INDEXTABLE_LIMIT = "norm_limit";
        public const string FIELD_INDEXTABLE_COMPLIANCE = "index_compliance";


        /// <summary>
        /// Every normativa field reads indexNc, the index in the current position whose Name equals
        /// Partition.NormativaIndex's Name.
        /// </summary>
        public const string FIELD_NORMATIVA_INDEX = "normativa_index";
        public const string FIELD_NORMATIVA_INDEX_VALUE = "normativa_index_value";
        public const string FIELD_NORMATIVA_INDEX_C = "normativa_index_valc";
        /// <summary>
        /// The band-range variants hold nullable values and go through ValueOrNA, unlike the plain
        /// valc and valctr fields.
        /// </summary>
        public const string FIELD_NORMATIVA_INDEX_C_50_3150 = "normativa_index_valc_50_3150";
        public const string FIELD_NORMATIVA_INDEX_C_50_5000 = "normativa_index_valc_50_5000";
        public const string FIELD_NORMATIVA_INDEX_C_100_5000 = "normativa_index_valc_100_5000";
        public const string FIELD_NORMATIVA_INDEX_CTR = "normativa_index_valctr";
        public const string FIELD_NORMATIVA_INDEX_CTR_50_3150 = "normativa_index_valctr_50_3150";
        public const string FIELD_NORMATIVA_INDEX_CTR_50_5000 = "normativa_index_valctr_50_5000";
        public const string FIELD_NORMATIVA_INDEX_CTR_100_5000 = "normativa_index_valctr_100_5000";
        public const string FIELD_NORMATIVA_SUM_UNTOWARD_DEV = "sum_untoward_dev";
        public const string FIELD_NORMATIVA_INDEX_DESC = "normativa_index_desc";
        public const string FIELD_NORMATIVA_RATING = "normativa_rating";

        /// <summary>
        /// Normativa and NormativaRating are returned as they are, so an empty string produces an
        /// empty field and not "N/A".
        /// </summary>
        public string Normativa { get; set; } = string.Empty;
        public string NormativaRating { get; set; } = string.Empty;
        public const string FIELD_NORMATIVA = "normativa";
        /// <summary>
        /// Resolved through GetIndexPlot with indexNc, so it falls back to the equipment chart when
        /// no normativa index matches.
        /// </summary>
        public const string FIELD_NORMATIVA_INDEX_PLOT = "normativa_index_plot";


        /// <summary>
        /// Unit is read without a null check, so any unit field with Unit unset throws inside
        /// GetField2 and resolves to null after logging.
        /// </summary>
        public LegacyUnitReview Unit { get; set; }
        /// <summary>
        /// Only the name, source room, receiver room and receiver volume fields fall back to
        /// Equipment when this is null; every other partition or index field throws and is logged.
        /// </summary>
        public LegacyPartition Partition { get; set; }
        /// <summary>
        /// The level fields (las, laf, laeq, lcs, lcf, lceq, lxy) and the fixed band value read
        /// Equipment directly, with no null check.
        /// </summary>
        public LegacyEquipment Equipment { get; set; }
        /// <summary>
        /// Zero-based position of the current index among the partition's indexes for PositionName;
        /// the single-index fields and the per-band tables all read the index at this position.
        /// </summary>
        public int IndexIndex { get; set; }
        public ReportTemplateGeneral TemplateGeneral { get; set; }

        /// <summary>
        /// Shared by ValueOrNA and by the fixed band value field for NaN entries.
        /// </summary>
        public const string NOT_APPLICABLE_LABEL = "N/A";

        /// <summary>
        /// For each level, the _nt constant maps to the property ending in _nT and the _n constant
        /// to the one ending in _n; the plain name maps to the bare property.
        /// </summary>
        public const string FIELD_LAS = "las";
        public const string FIELD_LAS_NT = "las_nt";
        public const string FIELD_LAS_N = "las_n";

        public const string FIELD_LAF = "laf";
        public const string FIELD_LAF_NT = "laf_nt";
        public const string FIELD_LAF_N = "laf_n";

        public const string FIELD_LAeq = "laeq";
        public const string FIELD_LAeq_NT = "laeq_nt";
        public const string FIELD_LAeq_N = "laeq_n";

        public const string FIELD_LCS = "lcs";
        public const string FIELD_LCS_NT = "lcs_nt";
        public const string FIELD_LCS_N = "lcs_n";

        public const string FIELD_LCF = "lcf";
        public const string FIELD_LCF_NT = "lcf_nt";
        public const string FIELD_LCF_N = "lcf_n";

        public const string FIELD_LCeq = "lceq";
        public const string FIELD_LCeq_NT = "lceq_nt";
        public const string FIELD_LCeq_N = "lceq_n";

        /// <summary>
        /// Lxy is returned whole, while index_band_value_fixed below steps through
        /// Equipment.LxyValues one element per resolution.
        /// </summary>
        public const string FIELD_LXY = "lxy";

        public const string FIELD_INDEX_BANDVALUE_FIXED = "index_band_value_fixed";

        /// <summary>
        /// Fields the base template resolves take precedence; this method answers only when the
        /// base returns null. Any exception, such as a missing position key, a null Unit or
        /// Partition, or IndexIndex out of range, is logged and the field gets null.
        /// </summary>
        protected override object GetField2(string fieldName, ref Microsoft.Office.Interop.Word.WdColor bgColor, ref Microsoft.Office.Interop.Word.WdColor fgColor, ref bool exclude, string lowFieldName)
        {
            // Starts null so that unmatched names and fields whose lookup throws both come back as
            // null.
            object returnObj = null;

            try
            {
                // The base class sees the field first; if it resolves the name, its value is
                // returned and the switch below is skipped.
                returnObj = base.GetField2(fieldName, ref bgColor, ref fgColor, ref exclude, lowFieldName);

                // Worked out before the switch because every normativa field uses it. If Partition
                // is null, PositionName is not a key or no normativa index is set, the result is
                // null and the other fields still resolve.
                LegacyIndex indexNc = Partition?.Indexes.GetValueOrDefault(PositionName)?.Select(i => i.Value).FirstOrDefault(i => i.Name == Partition.NormativaIndex?.Name);

                // Null is the only signal that the base did not handle the field, so a base field
                // whose real value is null is looked up again here.
                if (returnObj == null)
                {
                    // Cases match lowFieldName, not fieldName, which is passed to the base
                    // unchanged.
                    switch (lowFieldName)
                    {
                        case FIELD_UNIT_NAME:
                            // With Unit null this line throws; the catch below logs it and the
                            // field stays null.
                            returnObj = Unit.Name;
                            break;
                        case FIELD_UNIT_DESCRIPTION:
                            returnObj = Unit.Description;
                            break;
                        case FIELD_UNIT_FLOOR:
                            returnObj = Unit.Floor;
                            break;
                        case FIELD_UNIT_CLASS:
                            returnObj = Unit.ClasseEdificio ;
                            break;
                        case FIELD_PARTITION_NAME:
                            // The room fields fall back to Equipment, so an equipment report can
                            // fill them when no partition is set; description, area and type have
                            // no fallback.
                            returnObj = Partition?.Name ?? Equipment?.Name;
                            break;
                        case FIELD_PARTITION_DESC:
                            // No Equipment fallback: in an equipment-only report Partition is
                            // null, this throws, and the field resolves to null after logging.
                            returnObj = Partition.Description;
                            break;
                        case FIELD_PARTITION_SOURCE:
                            // Partition wins whenever it is set, even if its SourceRoom is null
                            // and Equipment has one, because ?? only falls back when the whole
                            // left side is null.
                            returnObj = Partition?.SourceRoom ?? Equipment?.SourceRoom;
                            break;
                        case FIELD_PARTITION_RECEIVER:
                            returnObj = Partition?.ReceiverRoom ?? Equipment?.ReceiverRoom;
                            break;
                        case FIELD_PARTITION_RECEIVER_VOL:
                            // Null when both Partition and Equipment are unset, or when the chosen
                            // object has no volume.
                            returnObj = Partition?.ReceiverRoomVolume ?? Equipment?.ReceiverRoomVolume;
                            break;
                        case FIELD_PARTITION_AREA:
                            returnObj = Partition.Area;
                            break;
                        case FIELD_PARTITION_TYPE:
                            returnObj = Partition.Type;
                            break;
                        case FIELD_SOURCE_POSITION:
                            // Returned as stored, so the position field shows exactly the key used
                            // for the index lookups.
                            returnObj = PositionName;
                            break;
                        case FIELD_NORMATIVA:
                            returnObj = Normativa;
                            break;
                        case FIELD_NORMATIVA_RATING:
                            returnObj = NormativaRating;
                            break;
                        case FIELD_NORMATIVA_INDEX:
                            // Null when no normativa index was found, which leaves the field empty
                            // instead of raising an exception.
                            returnObj = indexNc?.Name;
                            break;
                        case FIELD_NORMATIVA_INDEX_DESC:
                            returnObj = indexNc?.Description;
                            break;
                        case FIELD_NORMATIVA_INDEX_VALUE:
                            // The value, C and Ctr fields return the raw values and are not routed
                            // through ValueOrNA, so they get no " dB" suffix and no "N/A".
                            returnObj = indexNc?.Value;
                            break;
                        case FIELD_NORMATIVA_INDEX_C:
                            returnObj = indexNc?.ValueC;
                            break;
                        case FIELD_NORMATIVA_INDEX_C_50_3150:
                            // The band-range corrections are nullable. A missing value prints
                            // "N/A" and any other value gets " dB", for example -1.5 becomes "-1.5
                            // dB".
                            returnObj = ValueOrNA(indexNc?.ValueC_50_3150?.ToString());
                            break;
                        case FIELD_NORMATIVA_INDEX_C_50_5000:
                            returnObj = ValueOrNA(indexNc?.ValueC_50_5000?.ToString());
                            break;
                        case FIELD_NORMATIVA_INDEX_C_100_5000:
                            returnObj = ValueOrNA(indexNc?.ValueC_100_5000?.ToString());
                            break;
                        case FIELD_NORMATIVA_INDEX_CTR:
                            returnObj = indexNc?.ValueCtr;
                            break;
                        case FIELD_NORMATIVA_INDEX_CTR_50_3150:
                            returnObj = ValueOrNA(indexNc?.ValueCtr_50_3150?.ToString());
                            break;
                        case FIELD_NORMATIVA_INDEX_CTR_50_5000:
                            returnObj = ValueOrNA(indexNc?.ValueCtr_50_5000?.ToString());
                            break;
                        case FIELD_NORMATIVA_INDEX_CTR_100_5000:
                            returnObj = ValueOrNA(indexNc?.ValueCtr_100_5000?.ToString());
                            break;
                        case FIELD_NORMATIVA_INDEX_PLOT:
                            // Passing a null indexNc is allowed; GetIndexPlot then uses the
                            // equipment chart if Equipment is set.
                            returnObj = GetIndexPlot(indexNc);
                            break;
                        case FIELD_NORMATIVA_SUM_UNTOWARD_DEV:
                            // Returned unformatted, like the value, C and Ctr fields.
                            returnObj = indexNc?.SumUntowardDev;
                            break;
                        case FIELD_INDEX_NAME:
                            // The single-index fields use ElementAt(IndexIndex), so they depend on
                            // the order of the position's dictionary entries staying the same as
                            // the order in which IndexIndex was chosen.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).Name;
                            break;
                        case FIELD_INDEX_DESC:
                            // Indexes[PositionName] throws when the key is missing, and ElementAt
                            // throws when IndexIndex is negative or not below the number of
                            // indexes for the position; both are caught and logged.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).Description;
                            break;
                        // The *_t fields return one cell per index in column 1 to 6 of the review
                        // table, giving one row per index. All of them must list the indexes in
                        // the same order so the cells of a row belong to the same index.
                        case FIELD_INDEXTABLE_NAME:
                            // Column 1 of the review table holds each index's name as the row
                            // label.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value)
                                                                    .Select(v => new TableCell(col: 1, content: v.Name, tableName: FIELD_INDEX_REVIEW)).ToList();
                            break;
                        case FIELD_INDEX_VALUE:
                            // Unformatted here, while the table form below rounds to one decimal.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).Value;
                            break;
                        case FIELD_INDEXTABLE_VALUE:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value)
                                                                    .Select(v => new TableCell(col: 2, content: v.Value.ToString("F1"), tableName: FIELD_INDEX_REVIEW)).ToList();
                            break;
                        case FIELD_INDEX_VALC:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).ValueC;
                            break;
                        case FIELD_INDEXTABLE_VALC:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value)
                                                                    .Select(v => new TableCell(col: 3, content: v.ValueC.ToString("F1"), tableName: FIELD_INDEX_REVIEW)).ToList();
                            break;
                        case FIELD_INDEX_VALCTR:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).ValueCtr;
                            break;
                        case FIELD_INDEXTABLE_VALCTR:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value)
                                                                    .Select(v => new TableCell(col: 4, content: v.ValueCtr.ToString("F1"), tableName: FIELD_INDEX_REVIEW)).ToList();
                            break;
                        case FIELD_INDEXTABLE_LIMIT:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value)
                                                                    .Select(v => new TableCell(
                                                                    	col: 5, 
                                                                        content: v.Limit?.ToString("F1"), 
                                                                        tableName: FIELD_INDEX_REVIEW)
                                                                    	).ToList();
                            break;
                        case FIELD_INDEXTABLE_COMPLIANCE:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value)
                                .Select(v => new TableCell(col: 6, content: v.ComplianceLabel, tableName: FIELD_INDEX_REVIEW)).ToList();
                            break;
                        // Per-band columns: 1 band name, 2 value, 3 reference, 4 shifted
                        // reference, 5 difference. The short table uses only name, value and
                        // shifted reference, in columns 1, 2 and 3 of its own table.
                        case FIELD_INDEX_BANDNAME:
                            // One row per band name; the other per-band columns only line up if
                            // Bands, BandsValues, BandsReferences, BandShiftedReferences and
                            // GetDifference() give the same number of items in the same band
                            // order.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).Bands
                                                                    .Select(b => new TableCell(col: 1, content: b, tableName: FIELD_INDEX_PERBAND)).ToList();
                            break;
                        case FIELD_INDEX_BANDNAME_SHORT:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).Bands
                                                        .Select(b => new TableCell(col: 1, content: b, tableName: FIELD_INDEX_PERBAND_SHORT)).ToList();
                            break;
                        case FIELD_INDEX_BANDVALUE:
                            // Band values go in column 2, rounded to one decimal.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).BandsValues
                                                                    .Select(bv => new TableCell(col: 2, content: bv.ToString("F1"), tableName: FIELD_INDEX_PERBAND)).ToList();
                            break;
                        case FIELD_INDEX_BANDREF:
                            // Column 3 holds the reference curve for each band.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).BandsReferences
                                                                    .Select(bv => new TableCell(col: 3, content: bv.ToString("F1"), tableName: FIELD_INDEX_PERBAND)).ToList();
                            break;
                        case FIELD_INDEX_BANDSHIFTREF:
                            // Column 4 of the full table holds the shifted reference, which is
                            // column 3 of the short table below.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).BandShiftedReferences
                                                                    .Select(bv => new TableCell(col: 4, content: bv.ToString("F1"), tableName: FIELD_INDEX_PERBAND)).ToList();
                            break;
                        case FIELD_INDEX_BANDSHIFTREF_SHORT:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).BandShiftedReferences
                                                                    .Select(bv => new TableCell(col: 3, content: bv.ToString("F1"), tableName: FIELD_INDEX_PERBAND_SHORT)).ToList();
                            break;
                        case FIELD_INDEX_BANDVALUE_FIXED:
                            // Each time this field is resolved, the shared cursor moves forward by
                            // one, so repeated occurrences in the document take successive
                            // LxyValues in order. The cursor is never reset here. NaN prints
                            // "N/A"; otherwise index - 1 reads the element just consumed.
                            returnObj = Equipment.LxyValues[Equipment.LxyValue_index++] is double.NaN ? (object)NOT_APPLICABLE_LABEL : Equipment.LxyValues[Equipment.LxyValue_index - 1];
                            break;
                        case FIELD_INDEX_BANDVALUE_SHORT:
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).BandsValues
                                                                    .Select(bv => new TableCell(col: 2, content: bv.ToString("F1"), tableName: FIELD_INDEX_PERBAND_SHORT)).ToList();
                            break;
                        case FIELD_INDEX_DIFFERENCE:
                            // GetDifference supplies the per-band differences that fill column 5.
                            returnObj = Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex).GetDifference()
                                                                    .Select(bv => new TableCell(col: 5, content: bv.ToString("F1"), tableName: FIELD_INDEX_PERBAND)).ToList();
                            break;
                        case FIELD_INDEX_PLOT:
                            // Plots the chart of the index at IndexIndex; if that index has no
                            // chart, the equipment chart is used.
                            returnObj = GetIndexPlot(Partition.Indexes[PositionName].Select(i => i.Value).ElementAt(this.IndexIndex));
                            break;
                        case FIELD_LAS:
                            // Level values are returned raw and not formatted, so numeric
                            // formatting is left to whatever writes the field.
                            returnObj = Equipment.LAS;
                            break;
                        case FIELD_LAS_N:
                            returnObj = Equipment.LAS_n;
                            break;
                        case FIELD_LAS_NT:
                            returnObj = Equipment.LAS_nT;
                            break;
                        case FIELD_LAF:
                            returnObj = Equipment.LAF;
                            break;
                        case FIELD_LAF_N:
                            returnObj = Equipment.LAF_n;
                            break;
                        case FIELD_LAF_NT:
                            returnObj = Equipment.LAF_nT;
                            break;
                        case FIELD_LAeq:
                            returnObj = Equipment.LAeq;
                            break;
                        case FIELD_LAeq_N:
                            returnObj = Equipment.LAeq_n;
                            break;
                        case FIELD_LAeq_NT:
                            returnObj = Equipment.LAeq_nT;
                            break;
                        case FIELD_LCS:
                            returnObj = Equipment.LCS;
                            break;
                        case FIELD_LCS_N:
                            returnObj = Equipment.LCS_n;
                            break;
                        case FIELD_LCS_NT:
                            returnObj = Equipment.LCS_nT;
                            break;
                        case FIELD_LCF:
                            returnObj = Equipment.LCF;
                            break;
                        case FIELD_LCF_N:
                            returnObj = Equipment.LCF_n;
                            break;
                        case FIELD_LCF_NT:
                            returnObj = Equipment.LCF_nT;
                            break;
                        case FIELD_LCeq:
                            returnObj = Equipment.LCeq;
                            break;
                        case FIELD_LCeq_N:
                            returnObj = Equipment.LCeq_n;
                            break;
                        case FIELD_LCeq_NT:
                            returnObj = Equipment.LCeq_nT;
                            break;
                        case FIELD_LXY:
                            // The single Lxy value, which is separate from the LxyValues list used
                            // by the fixed band field.
                            returnObj = Equipment.Lxy;
                            break;
                        default:
                            // Unknown names leave returnObj null, which the caller receives in the
                            // same way as a failed lookup.
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so one bad field does not stop the
                // rest of the template from being filled.
                _log.Log.Error(ex);
            }

            // Null here covers three cases: the field name is unknown, the value is missing, or
            // the lookup threw.
            return returnObj;
        }

        /// <summary>
        /// Wraps an optional reading for display: null or empty gives "N/A", anything else gets a "
        /// dB" suffix.
        /// </summary>
        private string ValueOrNA(string value)
        {
            // The input is already a string; the null-conditional keeps a null reading as null for
            // the check below.
            var valueToReturn = value?.ToString();
            // Empty counts as missing too, so a reading whose ToString gives an empty string also
            // prints "N/A".
            if (string.IsNullOrEmpty(valueToReturn))
            {
                return NOT_APPLICABLE_LABEL;
            }

            // Appends the unit to the reading's own text, for example "-2" becomes "-2 dB".
            return valueToReturn += " dB";
        }

        /// <summary>
        /// Returns a one-item list holding the index's chart captioned with its description.
        /// Without a chart, the equipment chart is used with an empty caption. The result is null
        /// only when both the index chart and Equipment are missing.
        /// </summary>
        private object GetIndexPlot(LegacyIndex index)
        {
            // A null index counts the same as an index with no chart, so both fall through to the
            // equipment chart.
            if (index?.Grafico != null)
            {
                return new List<LegacyReportGrafico>{
                new LegacyReportGrafico(){
                    // The index description becomes the caption under its chart.
                    Bitmap = index.Grafico,
                    Didascalia = index.Description
                }
            };
            }
            else if (Equipment != null)
            {
                // Equipment.Grafico is not checked, so a one-item list with a null Bitmap can be
                // returned when the equipment has no chart.
                return new List<LegacyReportGrafico>{
                new LegacyReportGrafico(){
                    Bitmap = Equipment.Grafico,
                    Didascalia = string.Empty
                }
                };
            }

            // Reached only when the index has no chart and Equipment is null; the field is then
            // left empty.
            return null;
        }
    }
}
