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
        /// Misura di immissione (nell'ambiente ricevente).
        /// </summary>
        Immissione = 0x08,

        /// <summary>
        /// Misura di emissione (presso l'impianto).
        /// </summary>
        Emissione = 0x10,

        /// <summary>
        /// Misura con costante di tempo Fast.
        /// </summary>
        Fast = 0x20,
    }
}
