namespace lanbenia.pnds.service.tuning.objects
{
    /// <summary>
    /// A tuning template that the cloud asset service lists and loads.
    /// </summary>
    public class TuningTemplate
    {
        public string Name { get; set; } = string.Empty;
    }
}
