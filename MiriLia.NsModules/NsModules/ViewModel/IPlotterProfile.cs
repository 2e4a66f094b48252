/*
 * Declares a profile plotter that adds MatchLayout to the IPlotter contract.
 */
namespace MiriLia.NsModules.ViewModel;

public interface IPlotterProfile : IPlotter
{
    void MatchLayout();
}
