/*
 * Reasons an override falls back: no database, missing attribute, parse error.
 */
namespace lanbenia.pnds.service.files;

public enum OverrideFallbackReason
{
    DatabaseUnavailable,
    AttributeNotFound,
    ParseError,
}
