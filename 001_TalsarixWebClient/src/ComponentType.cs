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
        OTHER,
        /// <summary>
        /// Widget kinds as the parameter panel names them. They keep their own values, since the server sends
        /// these exact names.
        /// </summary>
        Text,
        List,
        Date,
        Tree,
        OLAP,
        Drill,
        CASCADELIST,
        COMPUTING,
        ComboBox,
        DateTime,
        UploadFile,
        DateTreeSelect,
        MemberSelectTree,
        DropDownSelectTree,
        FreqDatePick,
        FreqDatePickRange,
        radio
    }
}
