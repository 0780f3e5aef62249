using Talsarix.WebClient.Http;

namespace SeldeRia
{
    /// <summary>
    /// A report or document of the list was double-clicked.
    /// </summary>
    public delegate void ResItemDoubleClickDelegate(object sender, ICatalogElement ele);

    /// <summary>
    /// A folder of the list was double-clicked.
    /// </summary>
    public delegate void FolderDoubleClickDelegate(object sender, ICatalogElement ele);
}
