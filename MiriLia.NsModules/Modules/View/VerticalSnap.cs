using System;
using ScottPlot;
using ScottPlot.SnapLogic;

namespace MiriLia.Modules.View
{
    /// <summary>
    /// Snaps a dragged vertical line to the nearest sample position in xs. With semiWidth the line
    /// stops half a sample before the sample (the sample's left edge), and SemiWidth says by how much.
    /// </summary>
    public class VerticalSnap : ISnap2D
    {
        private readonly double[] _xs;

        public VerticalSnap(double[] xs, bool semiWidth = false)
        {
            _xs = xs ?? Array.Empty<double>();
            SemiWidth = semiWidth && _xs.Length > 1 ? (_xs[1] - _xs[0]) / 2 : 0;
        }

        /// <summary>Half the spacing of the first two samples when the line snaps to edges, otherwise 0.</summary>
        public double SemiWidth { get; }

        public Coordinate Snap(Coordinate value)
        {
            if (_xs.Length == 0)
                return value;
            var x = value.X + SemiWidth;
            var index = Array.BinarySearch(_xs, x);
            if (index < 0)
            {
                index = ~index;
                if (index == _xs.Length || index > 0 && x - _xs[index - 1] <= _xs[index] - x)
                    index--;
            }
            return new Coordinate(_xs[index] - SemiWidth, value.Y);
        }
    }
}
