using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// The value of a Moving Test module's Xml node.
    /// </summary>
    [System.Serializable]
    public class MovingTestModuleEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// Gets or sets the number of cycles of a Moving Test.
        /// </summary>
        [XmlElement()]
        public int NumOfCycles { get; set; }

        /// <summary>
        /// Gets or sets the loop type of a Moving Test.
        /// </summary>
        [XmlElement()]
        public MovingTestLoopType LoopType { get; set; }

        /// <summary>
        /// Gets or sets the mode type of a Moving Test.
        /// </summary>
        [XmlElement()]
        public MovingTestType ModeType { get; set; }

        /// <summary>
        /// Gets or sets the Velocity Mode list of this Moving Test.
        /// </summary>
        [XmlIgnore]
        public List<MovingTestVelocityModeDataItem> VelocityModeDataEntries { get; set; }
            = new List<MovingTestVelocityModeDataItem>();

        /// <summary>
        /// Gets or sets the Positioning Mode list of this Moving Test.
        /// </summary>
        [XmlIgnore]
        public List<MovingTestPositioningModeDataItem> PositioningModeDataEntries { get; set; }
            = new List<MovingTestPositioningModeDataItem>();

        /// <summary>
        /// Gets or sets the Torque Mode list of this Moving Test.
        /// </summary>
        [XmlIgnore]
        public List<MovingTestTorqueModeDataItem> TorqueModeDataEntries { get; set; }
            = new List<MovingTestTorqueModeDataItem>();
    }
}
