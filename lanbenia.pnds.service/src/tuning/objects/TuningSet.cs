using System.Collections.Generic;

namespace lanbenia.pnds.service.tuning.objects
{
    /// <summary>
    /// One set of tuning parameters, in groups.
    /// </summary>
    public class TuningSet
    {
        public string Name { get; set; } = string.Empty;

        public List<TuningGroup> ParameterGroups { get; set; } = new();
    }
}
