/*
 * Lists five axis-scale command targets: TimeHistory and four spectral views.
 */
namespace MiriLia.NsModules.ViewModel;

public enum SetAxisScaleCommandEnum { TimeHistory, SpectralGeneral, SpectralHistogram, SpectralHeatmap, SpectralProfile }
