/*
 * Reports template-override fallbacks: TemplateOverrideResult wraps one fallback list,
 * SystemOverrideReport ties it to a system name, and TemplateCreationResult flags whether any
 * system fell back. Constructors turn null lists into empty arrays, so the Count and Any checks
 * never meet null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.files;

public sealed class TemplateOverrideResult
{
    public TemplateOverrideResult(IReadOnlyList<OverrideFallback> fallbacks)
    {
        Fallbacks = fallbacks ?? Array.Empty<OverrideFallback>();
    }

    public static TemplateOverrideResult None { get; } = new(Array.Empty<OverrideFallback>());

    public IReadOnlyList<OverrideFallback> Fallbacks { get; }

    public bool HasFallbacks => Fallbacks.Count > 0;

    /// <summary>
    /// True when at least one fallback's reason is DatabaseUnavailable.
    /// </summary>
    public bool DatabaseUnavailable =>
        Fallbacks.Any(fallback => fallback.Reason == OverrideFallbackReason.DatabaseUnavailable);
}

public sealed record SystemOverrideReport(string SystemName, TemplateOverrideResult Result);

public sealed class TemplateCreationResult
{
    public TemplateCreationResult(IReadOnlyList<SystemOverrideReport> systems)
    {
        Systems = systems ?? Array.Empty<SystemOverrideReport>();
    }

    public IReadOnlyList<SystemOverrideReport> Systems { get; }

    public bool HasFallbacks => Systems.Any(system => system.Result.HasFallbacks);
}
