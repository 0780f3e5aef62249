using System.Collections;
using System.Windows.Forms;

namespace WordAddInBase
{
    /// <summary>
    /// A parameter dialog for one or more reports.
    /// </summary>
    public interface IParamPanel
    {
        bool hasParameter();

        DialogResult OpenDialog();

        /// <summary>
        /// Report node id to a Hashtable of parameter id to [value, display value].
        /// </summary>
        Hashtable getReportsParametersValuesTable();

        /// <summary>
        /// Closes the report sessions the panel opened.
        /// </summary>
        void DisposeService();

        bool IsDisposed { get; }

        void Dispose();
    }
}
