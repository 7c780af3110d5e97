/*
 * Variable ordering choices: by definition, or alphabetical.
 */
namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

public enum VariableSortMode
{
    Definition,
    Alphabetical
}
