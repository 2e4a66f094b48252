/*
 * Builds a 256-entry lookup table that turns a byte intensity into an RGB color by splitting 0–255
 * into near-equal consecutive bands, one per list entry in list order. The constructor fills three
 * parallel byte arrays once, and GetRGB only indexes them.
 */
namespace MiriLia.Modules.Plotter;

using ScottPlot;
using System;
  using System.Collections.Generic;
  using System.Drawing;
  using MiriLia.NsUtility;

using SdColor = System.Drawing.Color;
using ScottPlot.Drawing;
using System.Linq;

public class CustomColorMap : BaseLogged, IColormap
  {
    public string Name => "CustomColrMap";
    public double ValueRate { get; private set; } = 1;
    readonly byte[] RedValues = new byte[256];
    readonly byte[] GreenValues = new byte[256];
    readonly byte[] BlueValues = new byte[256];
    
    private List<ColorIntensity> _colorIntensities;
    private double _maxValue;
    private double _maxValueScale;

    public CustomColorMap(List<ColorIntensity> colors)
    {
      _colorIntensities = colors;
      // Each color gets baseCount entries, plus one extra when the band's true end is not yet
      // within 1; e.g. 3 colors give 85.33, so indices 0–84, 85–169 and 170–255.
      var splitRange = 256 / (double)colors.Count;
      var baseCount = (int)Math.Truncate(splitRange);
      var itemCount = 0;
      bool firstDiscard = false;

      var colorIndex = 0;
      for (int i = 0; i < RedValues.Length; i++)
      {
        if (itemCount == baseCount || firstDiscard)
        {
          // Moves on only once i is within 1 of the band's fractional end. With 7 colors (36.57),
          // the second band gets 37 entries.
          if ((colorIndex + 1) * splitRange - i < 1)
          {
            colorIndex++;
            itemCount = 0;
            firstDiscard = false;
          }
          else
          {
            firstDiscard = true;
          }
        }

        if (colorIndex >= colors.Count)
          colorIndex = colors.Count - 1;

        RedValues[i] = colors[colorIndex].Color.R;
        GreenValues[i] = colors[colorIndex].Color.G;
        BlueValues[i] = colors[colorIndex].Color.B;
        itemCount++;
      }
    }

    public (byte red, byte green, byte blue) GetRGB(byte value) => (RedValues[value], GreenValues[value], BlueValues[value]);
  }
