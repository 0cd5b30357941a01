namespace Allanor.WaveManager.Client.Attributes;

/// <summary>
/// Permet de définir des attributs pour le sorting dans les gridComponent
/// </summary>
public class SortingGridAttribute : Attribute
{
    /// <summary>
    /// Nom de la colonne
    /// </summary>
    public string ColumnName { get; set; }

    /// <summary>
    /// Si le nom de la colonne est visible
    /// </summary>
    public bool IsHeaderVisible { get; set; }

    /// <summary>
    /// Si la colonne est visible
    /// </summary>
    public bool IsVisible { get; set; }

    /// <summary>
    /// La class du thead
    /// </summary>
    public string ClassThead { get; set; }

    /// <summary>
    /// Active le sort sur la colonne
    /// </summary>
    public bool AllowSort { get; set; }

    /// <summary>
    /// L'ordre des colonnes
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Create attribut for sorting grid
    /// </summary>
    /// <param name="name">Name of the column</param>
    public SortingGridAttribute(string name)
    {
        // By default a column is visible, has a visible header and can be sorted; Order stays 0
        // and ClassThead stays null unless set.
        ColumnName = name;
        IsHeaderVisible = true;
        IsVisible = true;
        AllowSort = true;
    }
}
