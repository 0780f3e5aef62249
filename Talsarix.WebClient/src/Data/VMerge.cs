namespace Talsarix.WebClient.Data
{
    /// <summary>
    /// Null is a member name. As the first member, it is also the default value.
    /// </summary>
    public enum VMerge
    {
        Null,
        Restart,
        Continue,
        /// <summary>
        /// Names the add-in code uses for the same three states. Each is an alias of the value
        /// above, since the code compares them with the values a Table sets.
        /// </summary>
        NotMerged = Null,
        Start = Restart,
        VMerge_First = Restart,
        VMerge_Next = Continue
    }
}
