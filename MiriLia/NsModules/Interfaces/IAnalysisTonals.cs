/*
 * Declares the two tonal-component searches, each taking its own parameter object.
 */
namespace MiriLia.NsModules.Interfaces
{
    public interface IAnalysisTonals
    {
        double ValoreSpiccoNormativa { get; }
        ComponentiTonali RicercaTonali(RicercaTonaliParameters pars);
        ComponentiTonali RicercaTonaliSurvey(RicercaTonaliSurveyParameters pars);
    }
}
