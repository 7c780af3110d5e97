using System.Collections.Generic;

namespace lanbenia.pnds.service.tuning.objects
{
    /// <summary>
    /// The tuning parameter sets of a tuning module (read from JSON).
    /// </summary>
    public class TuningSettings
    {
        public List<TuningSet> ParameterSets { get; set; } = new();
    }
}
