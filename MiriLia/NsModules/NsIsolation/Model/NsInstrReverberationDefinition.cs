/*
 * Reads a reverberation attachment made of a JSON header followed by comma-separated rows, and
 * turns it into a definition plus one value line per row. FromReverberationAttachment deserializes
 * the header and then fills the fields that JSON ignores: octave flags, decay sectors, Factor,
 * bands and last_band. It then builds NsInstrValueLine objects, whose leading columns are named by
 * the header's metafields. NsInstrDecdimento separately builds a single-sector decay result from
 * the peak of a time history.
 */
namespace MiriLia.NsModules.NsIsolation.Model
{
    using MiriLia.NsModules.Db;
    using MiriLia.NsUtility;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class NsInstrReverberationDefinition : ViewModelBase
    {
        /// <summary>
        /// Set only by FromReverberationAttachment when band_order is 1; JsonIgnore keeps the
        /// header from supplying it.
        /// </summary>
        [JsonIgnore]
        public bool octave { get; set; } = false;
        /// <summary>
        /// Set when band_order is 3, and passed on to FrequencyBand.GetBandsValues when the band
        /// list is built.
        /// </summary>
        [JsonIgnore]
        public bool third_octave { get; set; } = false;
        [JsonProperty("band-number")]
        public int band_number { get; set; }
        [JsonProperty("band-order")]
        public int band_order
        {
            get;
            set;
        }
        [JsonProperty("band-start")]
        public double band_start { get; set; } = 50.0;
        /// <summary>
        /// Replaced by the last computed band once a definition is loaded.
        /// </summary>
        [JsonIgnore]
        public double last_band { get; set; } = 10000.0;

        /// <summary>
        /// Public field, so Newtonsoft binds it as well. It names the leading columns of each data
        /// row in order, and NsInstrValueLine looks up Time, Type, Tag and Position in it.
        /// </summary>
        public List<string> metafields = new List<string>();

        /// <summary>
        /// Raw sector names from the header; they are converted into Dinamiche after loading.
        /// </summary>
        public List<string> dynamics { get; set; } = new List<string>();

        public List<SettoriDecadimento> Dinamiche { get; set; } = new List<SettoriDecadimento>();
        public bool correlation { get; set; } = true;
        public bool linearity { get; set; } = true;

        [JsonIgnore]
        public double[] bands { get; set; } = new double[0];

        /// <summary>
        /// Starts at 1 and gains one each for correlation and linearity, so a loaded definition
        /// holds 1, 2 or 3.
        /// </summary>
        [JsonIgnore]
        public int Factor { get; set; } = 1;

        /// <summary>
        /// Returns (null, empty list) when the attachment is null or empty, or has no '{' before a
        /// '}'. Any exception is logged and the tuple is returned as filled so far, so a definition
        /// can come back with no lines.
        /// </summary>
        public static (NsInstrReverberationDefinition? definition, List<NsInstrValueLine> lines) FromReverberationAttachment(SoundSessionAttachment? attachment)
        {
            BaseLogged.log.Debug("Begin");
            var ret = (definition: (NsInstrReverberationDefinition?)null, lines: new List<NsInstrValueLine>());
            try
            {
                if (attachment != null && attachment.Attachment.Length > 0)
                {
                    var txt = Encoding.UTF8.GetString(attachment.Attachment);
                    // The header spans the first '{' through the first '}' after it; everything
                    // after that '}' is row data.
                    var index1 = txt.IndexOf('{');
                    var index2 = txt.IndexOf('}');

                    if (index1 >= 0 && index2 > index1)
                    {
                        var json = txt.Substring(index1, index2 - index1 + 1);
                        ret.definition = Newtonsoft.Json.JsonConvert.DeserializeObject<NsInstrReverberationDefinition>(json);
                    }

                    if (ret.definition != null)
                    {
                        // Only orders 1 and 3 set a flag; any other order leaves both flags false.
                        switch (ret.definition.band_order)
                        {
                            case 1:
                                ret.definition.octave = true;
                                break;
                            case 3:
                                ret.definition.third_octave = true;
                                break;
                        }
                        // Matching ignores case, and any unrecognised name maps to T10; e.g.
                        // ["EDT","t30","x"] gives [EDT, T30, T10].
                        ret.definition.Dinamiche = ret.definition.dynamics.Select((x) =>
                        {
                            switch (x.ToLower())
                            {
                                case "edt": return SettoriDecadimento.EDT;
                                case "t20": return SettoriDecadimento.T20;
                                case "t30": return SettoriDecadimento.T30;
                                case "tbest": return SettoriDecadimento.TBest;
                                default: return SettoriDecadimento.T10;
                            }
                        }).ToList();
                        ret.definition.Factor += ret.definition.correlation ? 1 : 0;
                        ret.definition.Factor += ret.definition.linearity ? 1 : 0;
                        // bands must be computed before last_band, which reads its final element.
                        // An empty result makes Last throw, and the catch then leaves lines empty.
                        ret.definition.bands = FrequencyBand.GetBandsValues(ret.definition.band_start, ret.definition.band_number, ret.definition.third_octave);
                        ret.definition.last_band = ret.definition.bands.Last();
                        // Splitting on both CR and LF and removing empty entries means CRLF
                        // endings produce no blank rows.
                        var temp = txt.Substring(index2 + 1).Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                        // The first remaining line is dropped and not parsed as values; if nothing
                        // follows the header this throws and is caught.
                        temp.RemoveAt(0);
                        // Empty fields are kept, so each value stays at the column position that
                        // metafields and the band order expect.
                        var array = temp.Select((x) => x.Split(new char[] { ',' }, System.StringSplitOptions.None)).ToArray();
                        ret.lines = array.Select((x) => new NsInstrValueLine(x, ret.definition.metafields)).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                BaseLogged.log.Error(e);
            }
            BaseLogged.log.Debug("End");
            return ret;
        }
    }

    /// <summary>
    /// One data row of the attachment, split into named metadata columns and the numeric values
    /// after them.
    /// </summary>
    public class NsInstrValueLine
    {
        /// <summary>
        /// Each known metafield is looked up by name, and an absent name leaves its property at the
        /// default. With metafields [Time, Type, Tag, Position] and row
        /// 120,INT_SOURCE,a,P1,0.5,,1.2 the result is Time 120, Type Source, Tag a, MeasPos P1 and
        /// Values [0.5, null, 1.2].
        /// </summary>
        public NsInstrValueLine(object[] line, List<string> metafields)
        {
            var index = metafields.IndexOf("Time");
            if (0 <= index && index < metafields.Count)
            {
                // Text that does not parse as a long leaves Time at 0.
                if (long.TryParse(line[index].ToString(), out long l))
                {
                    Time = l;
                }
            }
            index = metafields.IndexOf("Type");
            if (0 <= index && index < metafields.Count)
            {
                var dt = line[index].ToString() ?? string.Empty;
                // Only these two codes are mapped; other text leaves Type at its default.
                switch (dt)
                {
                    case "INT_SOURCE":
                        Type = DecayType.Source;
                        break;
                    case "INT_IMPULSE":
                        Type = DecayType.Impulse;
                        break;

                }
            }
            index = metafields.IndexOf("Tag");
            if (0 <= index && index < metafields.Count)
            {
                Tag = line[index].ToString() ?? string.Empty;
            }
            index = metafields.IndexOf("Position");
            if (0 <= index && index < metafields.Count)
            {
                MeasPos = line[index].ToString() ?? string.Empty;
            }
            // Values start right after the metadata columns and are parsed with the invariant
            // culture, so a decimal point is expected. Unparsable cells become null, so later
            // positions still line up with the bands.
            Values = line.Skip(metafields.Count).Select((x) =>
            {
                if (double.TryParse(x.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                {
                    return (double?)result;
                }
                return null;
            }).ToArray();
        }

        public long Time { get; set; }
        public DecayType Type { get; set; }
        public string Tag { get; set; } = string.Empty;
        public string MeasPos { get; set; } = string.Empty;
        public string SourcePos { get; set; } = string.Empty;
        public double?[] Values { get; set; } = new double?[] { };
    }

    public static class NsInstrDecdimento
    {
        /// <summary>
        /// Builds a decay whose start level is the peak of the first channel minus scarto; e.g.
        /// peak 80 and scarto 5 give Start 75. The line runs from the peak's timestamp to
        /// elapseMilliSec later. If the peak's index is out of range, the result has no line and no
        /// sector.
        /// </summary>
        public static Decadimento CalcolaDecadimento(SettoriDecadimento dinamica, int revTime, int elapseMilliSec, double scarto, TimeHistory th, double band, double correlazione, double linearità)
        {
            var max = th.Values.Max((x) => x[0]);
            var ret = new Decadimento(scarto) { Valori = new ValoriDecadimento(scarto) { Max = max, Start = max - scarto }, FromAttachment = true };
            var index = th.LastIndexOf(ret.Valori.Max, 0);
            if (0 <= index && index < th.Count)
            {
                var start = th.Timestamps[index];
                var end = start.AddMilliseconds(elapseMilliSec);
                var retta = MiriLia.NsModules.Db.RettaDiDecadimento.FromDinamicaRect(start.ToOADate(), ret.Valori.Start, end.ToOADate(), ret.Valori.T60, ret.Valori.T60);
                retta.Correlation = correlazione;
                retta.Linearity = linearità;
                ret.DecayLine.Add(band, retta);
                ret.Valori.Settori.Add(dinamica, new IntervalloDateTime(start, end));
            }
            return ret;
        }
    }
}
