namespace MiriLia.NsUtility;

/// <summary>
/// Role of a measurement: in a partition survey the source room level (Emitter), the receiving
/// room level (Receiver), its background (ReceiverBGN) and the reverberation time; in a
/// downloaded session main, background or contextual; NULL when not known yet.
/// </summary>
public enum MeasureType
{
    NULL,
    None,
    Emitter,
    Receiver,
    ReceiverBGN,
    Reverbation,
    Reverberation,
    Main,
    Background,
    Contextual,
    Misura_di_rumore_di_fondo,
    SoundSession,
    SoundTimeMeasure,
    ASTM,
}
