/*
 * Names the four directions a drag can take, with fixed values 0 to 3.
 */
namespace MiriLia.Modules.Plotter;

using ScottPlot;
  using System;
  using System.Drawing;
  using NsUtility;

using NsModules.Db;
using SdColor = System.Drawing.Color;
using ScottPlot.Renderable;
using NsModules.Plotter;
using FontSize = System.Double;


  public enum DraggingDirection
  {
    Left = 0,
    Right = 1,
    Top = 2,
    Down = 3
  }
