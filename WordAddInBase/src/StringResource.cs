/*
 * Exposes three static read-only strings, each returned straight from the matching entry in the
 * Resources class, so callers fetch these messages from one place.
 */
namespace WordAddInBase
{
    public class StringResource
    {
        public static string SystemTip
        {
            get
            {
                return Resources.System_Tip;
            }
        }

        public static string PanelName
        {
            get
            {
                return Resources.System_PanelName;
            }
        }

        public static string ShouldExitEditCell
        {
            get { return Resources.System_ShouldExitEditCell; }
        }

    }
}
