// Stands in for Telerik UI for WPF: StyleManager, the themes the code names, the Windows 8 palette and the localization manager.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    [TypeConverter(typeof(ThemeConverter))]
    public class Theme
    {
        protected internal Theme(string name) => Name = name;

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class CrystalTheme : Theme
    {
        public CrystalTheme() : base("Crystal") { }
    }

    public class Windows8Theme : Theme
    {
        public Windows8Theme() : base("Windows8") { }
    }

    /// <summary>Turns a theme name written in XAML (e.g. Theme="Windows8") into the theme.</summary>
    public class ThemeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is not string name) return base.ConvertFrom(context, culture, value);
            return name switch
            {
                "Crystal" => new CrystalTheme(),
                "Windows8" => new Windows8Theme(),
                _ => new Theme(name)
            };
        }
    }

    /// <summary>Holds the theme of the whole application and the theme set on single elements.</summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme",
            typeof(Theme), typeof(StyleManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static Theme ApplicationTheme { get; set; }

        public static Theme GetTheme(DependencyObject element) => (Theme)element.GetValue(ThemeProperty) ?? ApplicationTheme;
        public static void SetTheme(DependencyObject element, Theme value) => element.SetValue(ThemeProperty, value);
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
