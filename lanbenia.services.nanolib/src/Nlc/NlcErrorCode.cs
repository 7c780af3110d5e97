/*
 * Library result codes where Success is zero and the rest fall into groups of hundreds; for
 * example, ODDoesNotExist, ODInvalidAccess and ODTypeMismatch share the 400 range.
 */
namespace Nlc {
  public enum NlcErrorCode {
    Success = 0,
    GeneralError = 1,
    BusUnavailable = 100,
    CommunicationError = 200,
    ProtocolError = 300,
    ODDoesNotExist = 400,
    ODInvalidAccess = 401,
    ODTypeMismatch = 402,
    OperationAborted = 500,
    OperationNotSupported = 600,
    InvalidOperation = 601,
    InvalidArguments = 602,
    AccessDenied = 603,
    ResourceNotFound = 604,
    ResourceUnavailable = 605,
    OutOfMemory = 606,
    TimeoutError = 607 
  }

}
