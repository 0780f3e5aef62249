namespace Talsarix.WebClient.Authentication
{
    /// <summary>
    /// A sign-in extension that also implements this interface is told before and after the add-in
    /// embeds an OLE object (a workbook) in a document.
    /// </summary>
    public interface IAddOLEObjectListener
    {
        void BeforeAddOLEObject();
        void AfterAddOLEObject();
    }
}
