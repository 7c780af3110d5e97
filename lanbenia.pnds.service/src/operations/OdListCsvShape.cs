namespace lanbenia.pnds.service.operations;

/// <summary>
/// Shape of a one-OD-per-line CSV. HEADER lines are skipped by every shape.
/// </summary>
public enum OdListCsvShape
{
    /// <summary>"index;subindex;value" ; hex/dec with optional 0x prefix on index and subindex.</summary>
    KeyValue,

    /// <summary>"index;subindex;value;color" ; color tokens "red" / "green"; colored lines are checked.</summary>
    ColoredEntry,

    /// <summary>"index;subindex;minvalue;maxvalue;color" ; decimal integers; no value field; colored lines are checked.</summary>
    ColoredRange
}
