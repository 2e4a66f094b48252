/*
 * Holds a date-time interval with its own id, a source id and a flag marking it as a source.
 */
namespace MiriLia.Modules.Plotter;

  using NsModules.Plotter;
  using NsUtility;
  using NsModules.Db;
  using ScottPlot.Renderable;
  using Microsoft.Win32;

  public class ZoneMascherate
  {
    public IntervalloDateTime Zona { get; set; }
    public bool IsSorgente { get; set; }
    public string Id { get; set; }
    public string SorgenteId { get; set; }
  }
