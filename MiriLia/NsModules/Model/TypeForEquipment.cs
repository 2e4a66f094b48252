using System;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// Rappresenta le tipologie di spettro della misura.
    /// </summary>
    [Flags]
    public enum TypeForEquipment
    {
        /// <summary>
        /// Nessun spettro Levels o Reverberation.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Spettro Level.
        /// </summary>
        Levels = 0x01,

        /// <summary>
        /// Spettro Reverberation.
        /// </summary>
        Reverberation = 0x02,

        /// <summary>
        /// Spettro di fondo.
        /// </summary>
        Background = 0x04,

        /// <summary>
        /// Sia lo spettro dei livelli sia quello riverberante associato alla misura.
        /// </summary>
        LevelsAndReverberation = Levels | Reverberation,

        /// <summary>
        /// Misura di immissione (nell'ambiente ricevente): i livelli dell'impianto, come la scelta delle misure li marca (Fast).
        /// </summary>
        Immissione = Levels,

        /// <summary>
        /// Misura di emissione: gli spettri riverberanti, come la scelta delle misure li marca (Reverberation).
        /// </summary>
        Emissione = Reverberation,

        /// <summary>
        /// Misura con costante di tempo Fast: la registrazione dei livelli dell'impianto.
        /// </summary>
        Fast = Levels,
    }
}
