// Stands in for Telerik UI for WPF: StyleManager, the themes the code names, the Windows 8 palette and the localization manager.
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class CrystalTheme : Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    /// <summary>Holds the theme of the whole application.</summary>
    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }

    /// <summary>The colours of the Windows 8 theme; AccentColor starts at the theme's blue.</summary>
    public class Windows8Palette
    {
        public static Windows8Palette Palette { get; } = new Windows8Palette();

        public Color AccentColor { get; set; } = Color.FromRgb(0x25, 0xA0, 0xDA);
    }

    /// <summary>Gives the controls their texts; a derived manager set as Manager can replace any of them. The stand-in's
    /// controls carry no texts of their own, so the base manager has none to give.</summary>
    public class LocalizationManager
    {
        public static LocalizationManager Manager { get; set; } = new LocalizationManager();

        public virtual string GetStringOverride(string key) => null;
    }
}
