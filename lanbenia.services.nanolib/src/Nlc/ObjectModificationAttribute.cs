/*
 * Whether an object is Constant (0) or Variable (1).
 */
namespace Nlc {
  public enum ObjectModificationAttribute {
    Constant = 0,
    Variable 
  }

}
