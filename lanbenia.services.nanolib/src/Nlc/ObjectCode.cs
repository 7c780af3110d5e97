/*
 * Object kind codes; the values are sparse, jumping from Null (0) to Deftype (5).
 */
namespace Nlc {
  public enum ObjectCode {
    Null = 0,
    Deftype = 5,
    Defstruct = 6,
    Var = 7,
    Array = 8,
    Record = 9 
  }

}
