/*
 * The direction kind stored in each InOutType instance.
 */
namespace lanbenia.services.nanoj.model.enums {
    public enum InOutTypeEnum {
        In,
        Out,
        Inout
    }
}
