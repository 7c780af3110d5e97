using System.Collections.Generic;

namespace lanbenia.pnds.service.comm.objects
{
    /// <summary>
    /// Several entries whose values collide, each as an error.
    /// </summary>
    public class PnDConflict : PnDError
    {
        public List<PnDError> Errors { get; } = new();
    }
}
