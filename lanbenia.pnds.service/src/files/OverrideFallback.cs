using System;

namespace lanbenia.pnds.service.files;

/// <summary>
/// Record of a single control override that fell back to the generator default, with its reason code.
/// </summary>
/// <param name="ControlId">The control id that fell back to the generator default.</param>
/// <param name="ControlName">The control name that fell back to the generator default.</param>
/// <param name="Reason">The reason code for the fallback.</param>
public sealed record OverrideFallback(Guid ControlId, string ControlName, OverrideFallbackReason Reason);
