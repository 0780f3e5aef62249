namespace WordAddInBase
{
    /// <summary>
    /// A report parameter as the layout editor shows it: id, name and alias.
    /// </summary>
    public class ResObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
    }
}
