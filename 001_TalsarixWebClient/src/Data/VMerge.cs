namespace Talsarix.WebClient.Data
{
    /// <summary>
    /// Null is a member name. As the first member, it is also the default value.
    /// </summary>
    public enum VMerge
    {
        Null,
        Restart,
        Continue
    }
}
