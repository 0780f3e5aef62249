namespace Talsarix.WebClient
{
    /// <summary>
    /// Input widget kinds for parameters, referenced by Parameter.componentType.
    /// </summary>
    public enum ComponentType
    {
        COMBOBOX,
        DROPDOWNTREE,
        DATETIMEPICK,
        REPORTDATEPICK,
        FREQDATEPICK,
        TEXTINPUT,
        OLAPMEMBERPARAM,
        OLAPMEMBERDIALOG,
        LISTDIALOG,
        LISTPANEL,
        TREEDIALOG,
        MULTICALENDAR,
        OTHER
    }
}
