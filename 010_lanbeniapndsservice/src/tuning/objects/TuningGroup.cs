using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.tuning.objects
{
    /// <summary>
    /// A group of tuning parameters; linked parameters of a group follow each other's value.
    /// </summary>
    public class TuningGroup
    {
        public string Name { get; set; } = string.Empty;

        public List<TuningParameter> TuningParameters { get; set; } = new();

        /// <summary>
        /// The parameter at this object dictionary address, or null.
        /// </summary>
        public TuningParameter FindTuningParameter(ushort index, byte subIndex) =>
            TuningParameters.FirstOrDefault(p => p.Index == index && p.SubIndex == subIndex);
    }
}
