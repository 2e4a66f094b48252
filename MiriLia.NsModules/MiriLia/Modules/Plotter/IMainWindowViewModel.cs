/*
 * Settable flags recording which main-window tab or audio source view is selected.
 */
namespace MiriLia.Modules.Plotter;

public interface IMainWindowViewModel
{
  bool IsTabSpectralSelected { get; set; }
  bool IsTabStatisticaSpectralPerPeriodoSelected { get; set; }
  bool IsTabSpectralMinSelected { get; set; }
  bool IsPeriodicTabSelected { get; set; }
  bool IsAudioSourceSelected { get; set; }
}
