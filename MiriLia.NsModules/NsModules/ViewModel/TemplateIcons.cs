/*
 * Lists the template icon choices: none, word or fastReport.
 */
namespace MiriLia.NsModules.ViewModel;

public enum TemplateIcons
{
    none, word, fastReport
}
