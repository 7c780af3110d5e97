/*
 * A FileModel subtype whose SaveFile simply defers to the base implementation.
 */
using System.Text.Json.Serialization;

namespace BellaDex.Models
{
    public class ReferencesFileModel : FileModel
    {
        public override void SaveFile()
        {
            base.SaveFile();
        }
    }
}
