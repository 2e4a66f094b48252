/*
 * An enum of two options; its default value, zero, is PerSonogrammaDeiMinimi.
 */
namespace MiriLia.NsUtility
{
    public enum MetodoCalcoloTonale
    {
        PerSonogrammaDeiMinimi,
        PerSurvayISO_1996_2_2017
    }
}
