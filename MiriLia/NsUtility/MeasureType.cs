namespace MiriLia.NsUtility;

/// <summary>
/// Role of a measurement: in a partition survey the source room level (Emitter), the receiving
/// room level (Receiver), its background (ReceiverBGN) and the reverberation time; in a
/// downloaded session main, background or contextual; NULL (None) when not known yet. Each spelling
/// that the code uses for one role is one value.
/// </summary>
public enum MeasureType
{
    NULL,
    None = NULL,
    Emitter,
    Receiver,
    ReceiverBGN,
    Reverbation,
    Reverberation = Reverbation,
    Main,
    Background,
    Contextual,
    Misura_di_rumore_di_fondo,
    SoundSession,
    SoundTimeMeasure,
    ASTM,
}
