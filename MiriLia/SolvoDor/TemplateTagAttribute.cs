using System;
using System.Windows;

namespace SolvoDor;
/// <summary>
/// Attributo usato sulle Enumerazioni fields per indicare il tooltip.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
internal sealed class TemplateTagAttribute : Attribute
{
    readonly string positionalString;

    /// <summary>
    /// An empty resource id still takes the lookup path below, and the tooltip falls back to the
    /// empty string if the lookup throws.
    /// </summary>
    public TemplateTagAttribute(string resourceIdTooltip = "", bool showInList = true)
    {
        this.Tooltip = resourceIdTooltip;
        try
        {
            // FindResource throws when the key is not found or there is no running WPF
            // application. The catch keeps the raw resource id as the tooltip in that case.
            // The WPF Application is reached by name, so the attribute builds without WPF.
            var application = Type.GetType("System.Windows.Application, PresentationFramework").GetProperty("Current").GetValue(null);
            var key = application.GetType().GetMethod("FindResource").Invoke(application, new object[] { resourceIdTooltip });

            string? k = key?.ToString();
            
            // A resource whose ToString returns null leaves the tooltip null despite the
            // non-nullable declaration.
            this.Tooltip = k;
        }
        catch (Exception)
        {
        }

        this.ShowInList = showInList;

    }


    public string Tooltip { get; set; }

    public bool ShowInList { get; set; }
}
