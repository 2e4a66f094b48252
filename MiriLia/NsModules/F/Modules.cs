using System;

// The F# modules that DownloadMisura opens with `using static`. It takes from them only the Unix
// time conversion of its slice bounds; the other three modules give it nothing it calls.
namespace MiriLia.NsModules.F
{
    public static class Utility
    {
        /// <summary>Whole seconds since 1970-01-01, the date taken as UTC.</summary>
        public static long DateTimeToUnixTimeStamp(this DateTime date)
        {
            return (date.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
        }
    }

    public static class Enumerators { }

    public static class SoundStructs { }

    public static class SoundEvents { }
}
