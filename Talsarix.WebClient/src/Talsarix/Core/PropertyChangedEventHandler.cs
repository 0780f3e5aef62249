namespace Talsarix.Core
{
    /// <summary>
    /// Declared in Talsarix.Core, separate from the System.ComponentModel delegate of the same
    /// name.
    /// </summary>
    public delegate void PropertyChangedEventHandler(object sender,PropertyChangedEventArgs e);
}
