/*
 * Holds one sample pairing a timestamp with a numeric value.
 */
using System;

namespace MiriLia.NsModules.ViewModel;

public class MeasurePoint
{
    public DateTime X { get; set; }
    public double Y { get; set; }
}
