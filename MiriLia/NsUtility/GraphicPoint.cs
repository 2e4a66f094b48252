namespace MiriLia.NsUtility;

/// <summary>
/// A point of a plotted series found under a cursor: its position, its index in the series and
/// the name of the series (parameter) it belongs to.
/// </summary>
public class GraphicPoint
{
    public GraphicPoint()
    {
    }

    public GraphicPoint(double x, double y, int pointIndex, string serie, int paramIndex = 0)
    {
        pointX = x;
        pointY = y;
        this.pointIndex = pointIndex;
        param = serie;
        this.paramIndex = paramIndex;
    }

    public double pointX { get; set; }
    public double pointY { get; set; }
    public int pointIndex { get; set; }
    /// <summary>Name of the series or parameter the point belongs to.</summary>
    public string param { get; set; }
    /// <summary>Index of the parameter among those of the same series (-1 when there is none).</summary>
    public int paramIndex { get; set; }
}
