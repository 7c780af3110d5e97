using System;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// One object mapped into a PDO: its index and subindex, its length in bits and its name.
    /// </summary>
    [Serializable]
    public class CanAddress
    {
        public ushort Index { get; set; }

        public byte SubIndex { get; set; }

        public bool Accessable { get; set; }

        public int ObjectLength { get; set; }

        public string Description { get; set; }
    }
}
