/*
 * Gathers assembly metadata constants and the enums used by the legacy modules for export errors,
 * export kinds, table output, report sections and instrument kinds.
 */
using System;
using System.Runtime.Serialization;
using Json = Newtonsoft.Json;

namespace MiriLia.NsUtility
{
    public static class Version
    {
        public const string AssemblyFileVersion = "2.4.0.0";
        public const string AssemblyCompany = "Galdetix Italy s.r.l";
        public const string AssemblyCopyright = "Copyright © Galdetix Italy 2024 - 2026";
        public const string AssemblyProduct = "NoiseStudio 2.0  - Modules";
        public const string AssemblyTrademark = "";
        public const string AssemblyCulture = "";
    }
}
namespace MiriLia.NsModules.Legacy
{
    /// <summary>
    /// None is value 0, so an unset field of this type reads as no error.
    /// </summary>
    public enum ErrorExpotManager
    {
        None,
        TemplateNotLoaded
    }

    public enum ExportType
    {
        Word,
        ExportWordTemplate
    }

    public enum ObjTableType
    {
        Excel,
        Html
    }

    /// <summary>
    /// Flags lets Eventi and Tabella combine: 3 means both sections, 0 means neither.
    /// </summary>
    [Flags]
    public enum ReportLaeqTrType
    {
        None = 0,
        Eventi = 1,
        Tabella = 2
    }

    /// <summary>
    /// Json.NET writes these members as their EnumMember text, such as "Microphone" instead of 3,
    /// so reordering members does not change stored JSON.
    /// </summary>
    [Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum StrumentazioneEnum
    {
        [EnumMember(Value = "SoundLevelMeter")]
        SoundLevelMeter,
        [EnumMember(Value = "Preamplifier")]
        Preamplifier,
        [EnumMember(Value = "ExtensionCable")]
        ExtensionCable,
        [EnumMember(Value = "Microphone")]
        Microphone,
        [EnumMember(Value = "Windshield")]
        Windshield,
        [EnumMember(Value = "AcousticCalibrator")]
        AcousticCalibrator,
        [EnumMember(Value = "FilterOctave")]
        FilterOctave,
        [EnumMember(Value = "FilterThirdOctave")]
        FilterThirdOctave
    }
}
