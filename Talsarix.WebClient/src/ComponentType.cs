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
        COMPUTING,
        ComboBox,
        DateTime,
        UploadFile,
        DateTreeSelect,
        MemberSelectTree,
        DropDownSelectTree,
        FreqDatePick,
        FreqDatePickRange,
        radio,
        /// <summary>
        /// Names the desktop parameter panel builds its controls by, for the kinds that
        /// ParamControlBuilder reads the values of under the names above.
        /// </summary>
        List = ComboBox,
        Date = DateTime,
        Tree = DropDownSelectTree,
        OLAP = MemberSelectTree,
        Drill = DropDownSelectTree,
        CASCADELIST = DropDownSelectTree
    }
}
