namespace MiriLia.NsModules.NsIsolation.Model
{
    /// <summary>
    /// The rectangle that the isolation plots (IsolationPlotMap, IsolationPlotMisura, IsolationSpectralProfile)
    /// name in their `using Rectangle = Model.Rectangle;` alias, so that `Rectangle` there is not taken for the
    /// WPF shape or the drawing rectangle. They use no member of it.
    /// </summary>
    public class Rectangle
    {
    }
}
