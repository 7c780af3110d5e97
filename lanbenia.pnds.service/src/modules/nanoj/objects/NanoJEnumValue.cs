/*
 * An enumeration member that adds nothing to the base fields. Clone copies name, description,
 * value, visibility and enabled flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace lanbenia.pnds.service.modules.nanoj.objects;

public sealed class NanoJEnumValue : NanoJValueBase
{
    public override NanoJValueBase Clone(NanoJValueBase nanoJValueBase = null)
    {
        // A target that is not a NanoJEnumValue is ignored, and a new instance is filled instead.
        NanoJEnumValue output = nanoJValueBase as NanoJEnumValue ?? new NanoJEnumValue();

        output.Name = this.Name;
        output.Description = this.Description;
        output.Value = this.Value;
        output.Visible = this.Visible;
        output.Enabled = this.Enabled;

        return output;
    }
}
