namespace lanbenia.techbase.data
{
    /// <summary>
    /// A query filter for a data store: a field compared for equality, or a group of filters joined
    /// with Or / And.
    /// </summary>
    public class Filter
    {
        public string Field { get; set; }

        public string Eq { get; set; }

        public List<Filter> Or { get; set; }

        public List<Filter> And { get; set; }
    }
}
