using System.Drawing;

namespace Talsarix.WebClient.Util
{
    /// <summary>
    /// Process-wide configuration: the add-in's settings, published by the add-in when it creates
    /// them, and the background colour of its dialogs.
    /// </summary>
    public static class GlobalConfig
    {
        private static Color _dialogBackColor = ColorTranslator.FromHtml("#F4F6FA");

        public static IAddinSettings Settings { get; set; }

        public static Color DialogBackColor
        {
            get { return _dialogBackColor; }
            set { _dialogBackColor = value; }
        }
    }
}
