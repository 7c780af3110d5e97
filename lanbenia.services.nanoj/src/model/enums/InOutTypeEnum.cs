/*
 * Plain direction values that InOutType instances carry in Type.
 */
namespace lanbenia.services.nanoj.model.enums;

public enum InOutTypeEnum
{
    In,
    Out,
    Inout,
}
