using System.ComponentModel;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules
{
    /// <summary>How far above the background noise the widest usable dynamic range of a decay ends.</summary>
    public enum AlgoritmoIdentificazioneDinamicaMassima
    {
        [Description("DinamicaMassimaFondoPiu10dB")] FondoPiu10dB,
        [Description("DinamicaMassimaFondoPiu5dB")] FondoPiu5dB,
    }

    /// <summary>The reverberation settings of the user.</summary>
    public class ReverberationSettings
    {
        public AlgoritmoIdentificazioneDinamicaMassima IdentificazioneDinamicaMax { get; set; }
    }

    /// <summary>
    /// The decays of reverberation measurements (UNI EN ISO 3382-2): the kind of decay, the sectors
    /// T10, T20, T30 (and EDT) read from Scarto dB below the maximum, the background noise, the
    /// widest dynamic range above it, and the decay line fitted on a sector.
    /// </summary>
    public class Reverberation
    {
        public Reverberation(double scarto)
        {
            Scarto = scarto;
        }

        /// <summary>Drop below the maximum (dB) where the evaluation of a decay starts.</summary>
        public double Scarto { get; set; }

        /// <summary>
        /// An impulse response rises to its peak at once and needs Schroeder's integration; an
        /// interrupted noise holds its level (within 3 dB of the maximum over the 5 samples before
        /// the last one still within 3 dB of it, band levels summed) before it decays.
        /// </summary>
        public DecayType IdentifyTypeDecay(TimeHistory th, double[] bands)
        {
            var livelli = th.Values.Select(v => 10 * Math.Log10(v.Take(Math.Max(1, bands.Length)).Sum(l => Math.Pow(10, l / 10)))).ToArray();
            double max = livelli.Max();
            int iFine = Array.FindLastIndex(livelli, l => l >= max - 3);
            bool plateau = iFine >= 5 && livelli.Skip(iFine - 5).Take(5).All(l => max - l <= 3);
            return plateau ? DecayType.Sorgente : DecayType.SchroederReferenced;
        }

        /// <summary>The decay of every band (column firstBandIndex + i for the i-th band) of the series.</summary>
        public List<Decadimento> GetDecayIntervals(TimeHistory th, List<double> bands, DecayType decayType, int firstBandIndex,
            ReverberationSettings settings, SettoriDecadimento dinamica) =>
            bands.Select((b, i) => GetSingleDecayIntervals(th.GetSingleValueTimehistory(i + Math.Max(0, firstBandIndex)), decayType) ?? new Decadimento(Scarto)).ToList();

        /// <summary>
        /// The decay of a single-value series: from its maximum to its end, with the sectors whose
        /// levels fall 10, 20 and 30 dB below the start (Scarto dB under the maximum), the same sectors
        /// for the quality indexes (DeterminationT10/T20/T30, their Max the background level), EDT (from
        /// the decay's start down to 10 dB under the maximum; an interrupted noise's decay starts at the
        /// end of its plateau, the last sample within 3 dB of the maximum, as IdentifyTypeDecay reads it)
        /// and the background noise (from where the level comes within 5 dB of the energy mean of the
        /// last tenth of the series); the Schroeder dynamics, where ReverbTableVM's walk starts, run from
        /// the start to that background limit. Null when it never falls Scarto dB.
        /// </summary>
        public Decadimento GetSingleDecayIntervals(TimeHistory th, DecayType decayType)
        {
            var L = th.FirstValues.ToArray();
            if (L.Length == 0)
                return null;
            int iMax = Array.IndexOf(L, L.Max());
            var dec = new Decadimento(Scarto) { DecayType = decayType };
            dec.Valori.Max = L[iMax];
            dec.Valori.Start = L[iMax] - Scarto;
            int iStart = Primo(L, iMax, dec.Valori.Start);
            if (iStart < 0)
                return null;
            dec.Intervallo = new IntervalloDateTime(th.Timestamps[iMax], th.Timestamps[^1]);
            dec.Valori.Settori[SettoriDecadimento.Decadimento] = dec.Intervallo;
            foreach (var (settore, determinazione, dB) in new[] { (SettoriDecadimento.T10, SettoriDecadimento.DeterminationT10, 10), (SettoriDecadimento.T20, SettoriDecadimento.DeterminationT20, 20), (SettoriDecadimento.T30, SettoriDecadimento.DeterminationT30, 30) })
            {
                int iFine = Primo(L, iStart, dec.Valori.Start - dB);
                if (iFine < 0)
                    continue;
                dec.Valori.Settori[settore] = new IntervalloDateTime(th.Timestamps[iStart], th.Timestamps[iFine]);
                dec.Valori.Settori[determinazione] = new IntervalloDateTime(th.Timestamps[iStart], th.Timestamps[iFine]) { Max = Fondo(L) };
                if (settore == SettoriDecadimento.T10) dec.Valori.T10 = dec.Valori.Start - dB;
                if (settore == SettoriDecadimento.T20) dec.Valori.T20 = dec.Valori.Start - dB;
                if (settore == SettoriDecadimento.T30) dec.Valori.T30 = dec.Valori.Start - dB;
            }
            int iInizio = decayType == DecayType.Sorgente ? Array.FindLastIndex(L, iStart, l => l >= L[iMax] - 3) : iMax;
            int iEdt = Primo(L, iInizio, L[iMax] - 10);
            if (iEdt >= 0)
                dec.Valori.Settori[SettoriDecadimento.EDT] = new IntervalloDateTime(th.Timestamps[iInizio], th.Timestamps[iEdt]);
            int iFondo = Primo(L, iStart, Fondo(L) + 5);
            if (iFondo >= 0)
            {
                dec.Valori.Settori[SettoriDecadimento.RumoreDiFondo] = new IntervalloDateTime(th.Timestamps[iFondo], th.Timestamps[^1]);
                foreach (var schroeder in new[] { SettoriDecadimento.DinamicaReferencedSchroeder, SettoriDecadimento.DinamicaSchroeder })
                    dec.Valori.Settori[schroeder] = new IntervalloDateTime(th.Timestamps[iStart], th.Timestamps[iFondo]);
            }
            return dec;
        }

        /// <summary>
        /// The widest dynamic range of the decay (dB) and its sector: from Scarto dB below the
        /// maximum down to 10 dB (or 5 dB, as the settings say) above the background noise.
        /// </summary>
        public (double, IntervalloDateTime) GetDinamicaMassima(TimeHistory th, int column, IntervalloDateTime decay, double max,
            DecayType decayType, ReverberationSettings settings)
        {
            var L = th.GetValuesAt(column);
            double margine = settings?.IdentificazioneDinamicaMax == AlgoritmoIdentificazioneDinamicaMassima.FondoPiu5dB ? 5 : 10;
            double inizio = max - Scarto, fine = Fondo(L) + margine;
            int iInizio = Math.Max(0, Primo(L, 0, inizio));
            int iFine = Primo(L, iInizio, fine);
            if (iFine < 0) iFine = L.Length - 1;
            return (Math.Max(0, inizio - fine), new IntervalloDateTime(th.Timestamps[iInizio], th.Timestamps[iFine]));
        }

        /// <summary>
        /// Where the backward integration of a band stops: the first sample after the maximum that
        /// comes within 5 dB of the background noise (samples inside the masks left out of it), or the
        /// last sample; with the background level.
        /// </summary>
        public (int, double) GetBackwardIntegrationLimit(TimeHistory th, int band, List<IntervalloDateTime> masks)
        {
            var L = th.GetValuesAt(band);
            var fuoriMaschere = L.Where((l, i) => masks == null || !IntervalloDateTime.PointIn(masks, th.Timestamps[i], false)).ToArray();
            double fondo = Fondo(fuoriMaschere.Length > 0 ? fuoriMaschere : L);
            int iMax = Array.IndexOf(L, L.Max());
            int limite = Primo(L, iMax, fondo + 5);
            return (limite < 0 ? L.Length - 1 : limite, fondo);
        }

        /// <summary>
        /// Fits the decay line (least squares, x in OLE-automation days, y in dB) on the samples of a
        /// sector of the decay and keeps it for the band; its reverberation time is the time of a
        /// 60 dB drop.
        /// </summary>
        public void CalcolaTempiDiRiverbero(Decadimento dec, double band, DecayType decayType, SettoriDecadimento dinamica, double[] x, double[] y)
        {
            double livelloT60 = 0;
            dec.DecayLine[band] = RettaDiDecadimento.Regressione(x, y, x[0], ref livelloT60);
            dec.Valori.T60Rev = livelloT60;
        }

        /// <summary>The first index from da whose level is at or below the given one, or -1.</summary>
        private static int Primo(double[] L, int da, double livello)
        {
            for (int i = da; i < L.Length; i++)
                if (L[i] <= livello)
                    return i;
            return -1;
        }

        /// <summary>The background noise: the energy mean of the last tenth of the levels (at least one).</summary>
        private static double Fondo(double[] L) => FunzioniMatematiche.MediadB(L.Skip(L.Length - Math.Max(1, L.Length / 10)));
    }
}
