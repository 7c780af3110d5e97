using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace lanbenia.pnds.service.tuning.objects
{
    /// <summary>
    /// A group of tuning parameters; linked parameters of a group follow each other's value.
    /// </summary>
    public class TuningGroup
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The group's name as read from the JSON.
        /// </summary>
        [JsonIgnore]
        public string CategoryName => Name;

        public bool IsExpanded { get; set; }

        public List<TuningParameter> TuningParameters { get; set; } = new();

        /// <summary>
        /// The parameter at this object dictionary address, or null.
        /// </summary>
        public TuningParameter FindTuningParameter(ushort index, byte subIndex) =>
            TuningParameters.FirstOrDefault(p => p.Index == index && p.SubIndex == subIndex);
    }
}
