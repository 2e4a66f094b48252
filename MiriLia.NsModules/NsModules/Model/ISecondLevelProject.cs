namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// Project tree items below the top level, each with its own categories and icon.
    /// </summary>
    public interface ISecondLevelProject
    {
        /// <summary>
        /// Rappresenta l'istanza delle categorie associate al Progetto.
        /// </summary>
        Telerik.Windows.Data.RadObservableCollection<object> Category { get; set; }

        /// <summary>
        /// L'icona da utilizzare per la rappresentazione della tipologia nell'area del progetto.
        /// </summary>
        string Icon { get; set; }
    }
}
