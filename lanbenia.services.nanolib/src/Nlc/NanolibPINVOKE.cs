/*
 * Declares the managed entry points into the native library nanolib_csharp and registers managed
 * callbacks that the library uses for errors and strings. Each extern method forwards to one
 * native export. Native objects pass as HandleRef or raw IntPtr, enumerations as int, other
 * numbers as fixed-width integers, and strings through the default marshaler. Any object a new_
 * call returns as an IntPtr must be wrapped by the caller and freed once through the matching
 * delete_ call. Three nested helpers register delegates when this class's static fields are
 * initialized. One helper records a pending managed exception for each native error, and two turn
 * native narrow or wide strings into managed strings.
 */
namespace Nlc {

using System;
using System.Runtime.InteropServices;

partial class NanolibPINVOKE {

  /// <summary>
  /// Maps native error reports onto .NET exception types. Native code calls one of the registered
  /// delegates with a message. The matching setter builds the exception and hands it to
  /// SWIGPendingException.Set, so nothing is thrown while native frames are on the stack. The class
  /// has no instance state. Constructing it only triggers its static constructor, which performs
  /// the registration.
  /// </summary>
  protected class SWIGExceptionHelper {

    /// <summary>
    /// Signature for errors that carry only a message. The string parameter is marshaled from a
    /// native character pointer to a managed string before the setter body runs, so the setters
    /// never see raw pointers. A null native pointer arrives as a null string.
    /// </summary>
    public delegate void SWIGExceptionDelegate(string message);
    /// <summary>
    /// Signature for the argument family of exceptions, which also carry the name of the offending
    /// parameter. Native code passes the message first and the parameter name second, and each
    /// setter below keeps that order in its own parameter list.
    /// </summary>
    public delegate void SWIGExceptionArgumentDelegate(string message, string paramName);

    /// <summary>
    /// Each delegate sits in a static field so it stays reachable for as long as the type exists.
    /// Native code keeps only a raw function pointer to it, and the garbage collector cannot see
    /// that pointer. If the delegate were collected, a later native error report would jump into
    /// freed code. Static field initializers run in textual order before the static constructor
    /// body, so every field here already holds its delegate when registration runs.
    /// </summary>
    static SWIGExceptionDelegate applicationDelegate = new SWIGExceptionDelegate(SetPendingApplicationException);
    static SWIGExceptionDelegate arithmeticDelegate = new SWIGExceptionDelegate(SetPendingArithmeticException);
    static SWIGExceptionDelegate divideByZeroDelegate = new SWIGExceptionDelegate(SetPendingDivideByZeroException);
    /// <summary>
    /// The delegate names mirror the setter names one to one. When adding a new exception kind, add
    /// the setter, the field and the registration argument together, or the new setter will never
    /// be reached from native code.
    /// </summary>
    static SWIGExceptionDelegate indexOutOfRangeDelegate = new SWIGExceptionDelegate(SetPendingIndexOutOfRangeException);
    static SWIGExceptionDelegate invalidCastDelegate = new SWIGExceptionDelegate(SetPendingInvalidCastException);
    static SWIGExceptionDelegate invalidOperationDelegate = new SWIGExceptionDelegate(SetPendingInvalidOperationException);
    static SWIGExceptionDelegate ioDelegate = new SWIGExceptionDelegate(SetPendingIOException);
    static SWIGExceptionDelegate nullReferenceDelegate = new SWIGExceptionDelegate(SetPendingNullReferenceException);
    static SWIGExceptionDelegate outOfMemoryDelegate = new SWIGExceptionDelegate(SetPendingOutOfMemoryException);
    static SWIGExceptionDelegate overflowDelegate = new SWIGExceptionDelegate(SetPendingOverflowException);
    /// <summary>
    /// The catch-all for errors that fit none of the narrower .NET types. It is passed last in the
    /// registration call, matching the final parameter of the native registration function.
    /// </summary>
    static SWIGExceptionDelegate systemDelegate = new SWIGExceptionDelegate(SetPendingSystemException);

    /// <summary>
    /// The three two-string delegates are registered through a separate native function from the
    /// eleven one-string ones. Changing this group means changing these fields, the second extern
    /// declaration and the second call in the static constructor together.
    /// </summary>
    static SWIGExceptionArgumentDelegate argumentDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentException);
    static SWIGExceptionArgumentDelegate argumentNullDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentNullException);
    static SWIGExceptionArgumentDelegate argumentOutOfRangeDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentOutOfRangeException);
    
    /// <summary>
    /// Native code receives the delegates by position, so the argument order here must match the
    /// order of the native function's parameters. Swapping two arguments of the same delegate type
    /// still compiles, but every error of those two kinds would then raise the wrong exception
    /// type. Each delegate is marshaled as a function pointer for the duration of the registration
    /// call.
    /// </summary>
    [DllImport("nanolib_csharp", EntryPoint="SWIGRegisterExceptionCallbacks_nanolib_csharp")]
    public static extern void SWIGRegisterExceptionCallbacks_nanolib(
      SWIGExceptionDelegate applicationDelegate,
      SWIGExceptionDelegate arithmeticDelegate, SWIGExceptionDelegate divideByZeroDelegate, 
      SWIGExceptionDelegate indexOutOfRangeDelegate, SWIGExceptionDelegate invalidCastDelegate,
      SWIGExceptionDelegate invalidOperationDelegate, SWIGExceptionDelegate ioDelegate,
      SWIGExceptionDelegate nullReferenceDelegate, SWIGExceptionDelegate outOfMemoryDelegate, 
      SWIGExceptionDelegate overflowDelegate, SWIGExceptionDelegate systemExceptionDelegate);

    /// <summary>
    /// Registers the argument-exception setters. The managed name puts Argument after Callbacks
    /// while the entry point puts it before, so search by the EntryPoint string when tracing this
    /// to the native export.
    /// </summary>
    [DllImport("nanolib_csharp", EntryPoint="SWIGRegisterExceptionArgumentCallbacks_nanolib_csharp")]
    public static extern void SWIGRegisterExceptionCallbacksArgument_nanolib(
      SWIGExceptionArgumentDelegate argumentDelegate,
      SWIGExceptionArgumentDelegate argumentNullDelegate,
      SWIGExceptionArgumentDelegate argumentOutOfRangeDelegate);

    /// <summary>
    /// The eleven single-message setters share one shape. Each constructs the exception type in its
    /// name, using the native message and the result of SWIGPendingException.Retrieve as the inner
    /// exception, then stores the new exception with Set. A null from Retrieve is accepted by these
    /// two-argument constructors and leaves InnerException null. None of these setters throws; each
    /// only records an exception.
    /// </summary>
    static void SetPendingApplicationException(string message) {
      SWIGPendingException.Set(new global::System.ApplicationException(message, SWIGPendingException.Retrieve()));
    }
    /// <summary>
    /// ArithmeticException is the base of DivideByZeroException and OverflowException. The native
    /// side chooses which delegate to call, so catch blocks written for ArithmeticException also
    /// catch the two narrower kinds created below.
    /// </summary>
    static void SetPendingArithmeticException(string message) {
      SWIGPendingException.Set(new global::System.ArithmeticException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingDivideByZeroException(string message) {
      // Example: if native code reports a division failure with message "divide by zero" and
      // nothing is pending, the stored exception is a DivideByZeroException with that message and
      // a null InnerException.
      SWIGPendingException.Set(new global::System.DivideByZeroException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingIndexOutOfRangeException(string message) {
      // Creates a System.IndexOutOfRangeException, which is distinct from the
      // ArgumentOutOfRangeException built by the argument setter further down. Native code picks
      // the type by choosing which delegate to call.
      SWIGPendingException.Set(new global::System.IndexOutOfRangeException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingInvalidCastException(string message) {
      SWIGPendingException.Set(new global::System.InvalidCastException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingInvalidOperationException(string message) {
      // InvalidOperationException is the type catch handlers in wrapper code would see for native
      // state errors reported through this delegate. Its message is kept exactly as native code
      // supplied it.
      SWIGPendingException.Set(new global::System.InvalidOperationException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingIOException(string message) {
      // IOException lives in System.IO, hence the longer qualified name. Every type in these
      // setters is written with global:: so that a type named System or IO declared inside
      // namespace Nlc cannot shadow the framework type.
      SWIGPendingException.Set(new global::System.IO.IOException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingNullReferenceException(string message) {
      // Builds a managed NullReferenceException from a native report. It carries only the message
      // and chained inner exception, because no managed object was dereferenced.
      SWIGPendingException.Set(new global::System.NullReferenceException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingOutOfMemoryException(string message) {
      // Reporting an out-of-memory condition still allocates a new exception object here, like
      // every other setter, and chains any pending exception the same way.
      SWIGPendingException.Set(new global::System.OutOfMemoryException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingOverflowException(string message) {
      // OverflowException derives from ArithmeticException. Chaining follows the same rule as the
      // other setters: the result of Retrieve, null or not, becomes the inner exception.
      SWIGPendingException.Set(new global::System.OverflowException(message, SWIGPendingException.Retrieve()));
    }
    static void SetPendingSystemException(string message) {
      // SystemException is the broadest type in this group. Handlers that catch it also catch
      // several of the narrower types above, because most of them derive from SystemException.
      SWIGPendingException.Set(new global::System.SystemException(message, SWIGPendingException.Retrieve()));
    }

    
    /// <summary>
    /// Like the handlers above, the three argument handlers store a pending exception instead of
    /// throwing. If an exception is already pending, it becomes the inner exception, or its message
    /// is appended where the exception type has no constructor taking both a name and an inner one.
    /// </summary>
    static void SetPendingArgumentException(string message, string paramName) {
      // The ArgumentException constructor used here takes the message, then the parameter name,
      // then the inner exception. That lets the pending exception be chained as an object, unlike
      // in the two setters below.
      SWIGPendingException.Set(new global::System.ArgumentException(message, paramName, SWIGPendingException.Retrieve()));
    } 

    /// <summary>
    /// Worked example: with message "value missing", paramName "path" and a pending exception whose
    /// Message is "read failed", the stored exception is an ArgumentNullException for "path" whose
    /// message text starts with "value missing Inner Exception: read failed". The earlier exception
    /// object itself is dropped, and only its text survives.
    /// </summary>
    static void SetPendingArgumentNullException(string message, string paramName) {
      // Retrieve is called even when nothing was pending. In that case it returns null and the
      // message is passed through unchanged.
      global::System.Exception e = SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      // ArgumentNullException's two-string constructor takes the parameter name first and the
      // message second, the reverse of the ArgumentException call above. Swapping them would put
      // the message text into ParamName.
      SWIGPendingException.Set(new global::System.ArgumentNullException(paramName, message));
    }

    /// <summary>
    /// Follows the same three steps as the null-argument setter. ArgumentOutOfRangeException's
    /// two-string constructor also takes paramName before message. No actual value is supplied, so
    /// ActualValue stays null.
    /// </summary>
    static void SetPendingArgumentOutOfRangeException(string message, string paramName) {
      global::System.Exception e = SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      // As with ArgumentNullException, this constructor has no slot for an inner exception. That
      // is why the pending exception's text is folded into the message two lines up.
      SWIGPendingException.Set(new global::System.ArgumentOutOfRangeException(paramName, message));
    }

    /// <summary>
    /// Runs once, before the first instance is created; the field initializer of the outer class
    /// arranges that. It hands all fourteen delegates to the native library in two calls. If the
    /// library cannot be loaded or lacks an entry point, the exception thrown here surfaces as a
    /// TypeInitializationException, and every later use of the type throws again.
    /// </summary>
    static SWIGExceptionHelper() {
      // The one-message delegates are registered first, then the argument ones. The two calls do
      // not depend on each other, but both must complete before any native error can be delivered
      // to a managed setter.
      SWIGRegisterExceptionCallbacks_nanolib(
        applicationDelegate,
        arithmeticDelegate, 
        divideByZeroDelegate, 
        indexOutOfRangeDelegate, 
        invalidCastDelegate, 
        invalidOperationDelegate, 
        ioDelegate, 
        nullReferenceDelegate, 
        outOfMemoryDelegate, 
        overflowDelegate, 
        systemDelegate);

      // The three argument delegates go in the same order as the parameters of the second extern
      // declaration: plain argument, null argument, out-of-range argument.
      SWIGRegisterExceptionCallbacksArgument_nanolib(
        argumentDelegate, 
        argumentNullDelegate, 
        argumentOutOfRangeDelegate);
    }
  }

  /// <summary>
  /// Creates a helper instance; constructing it triggers the nested static constructor, so callback
  /// registration becomes part of initializing NanolibPINVOKE's static fields. The instance holds
  /// no state of its own.
  /// </summary>
  protected static SWIGExceptionHelper swigExceptionHelper = new SWIGExceptionHelper();

  /// <summary>
  /// Registers a callback through which native code can turn a C string into a managed string. The
  /// interop marshaler does the conversion: by the time CreateString runs, its argument is already
  /// a managed copy of the native characters.
  /// </summary>
  public class SWIGStringHelper {

    /// <summary>
    /// The delegate both receives and returns string, so the marshaler converts in both directions.
    /// On entry a native character pointer becomes a managed string, and on exit the returned
    /// managed string is marshaled back for native code.
    /// </summary>
    public delegate string SWIGStringDelegate(string message);
    /// <summary>
    /// Kept in a static field for the same reason as the exception delegates. The native library
    /// stores only a function pointer, so the delegate must not be collected while native code may
    /// still call it.
    /// </summary>
    static SWIGStringDelegate stringDelegate = new SWIGStringDelegate(CreateString);

    [DllImport("nanolib_csharp", EntryPoint="SWIGRegisterStringCallback_nanolib_csharp")]
    public static extern void SWIGRegisterStringCallback_nanolib(SWIGStringDelegate stringDelegate);

    /// <summary>
    /// Returns its argument unchanged because the conversion already happened during marshaling. A
    /// null native pointer arrives as null and is returned as null. For example, a native "abc"
    /// arrives as the managed string "abc" and is handed straight back.
    /// </summary>
    static string CreateString(string cString) {
      return cString;
    }

    /// <summary>
    /// Registers the delegate when the type is first initialized. The swigStringHelper field below
    /// forces that initialization as part of the outer class's static setup.
    /// </summary>
    static SWIGStringHelper() {
      SWIGRegisterStringCallback_nanolib(stringDelegate);
    }
  }

  /// <summary>
  /// Plays the same role as swigExceptionHelper: creating the instance runs SWIGStringHelper's
  /// static constructor, which registers the string callback.
  /// </summary>
  protected static SWIGStringHelper swigStringHelper = new SWIGStringHelper();

  /// <summary>
  /// The wide-string counterpart of SWIGStringHelper. Its delegate takes a raw IntPtr rather than a
  /// string, so the conversion is done explicitly with Marshal.PtrToStringUni instead of by the
  /// marshaler on entry.
  /// </summary>
  public class SWIGWStringHelper {

    /// <summary>
    /// Because the parameter is an IntPtr, nothing is converted on the way in. Only the returned
    /// managed string is marshaled back to native code.
    /// </summary>
    public delegate string SWIGWStringDelegate(IntPtr message);
    /// <summary>
    /// Held in a static field so the function pointer registered with the native library stays
    /// valid for the lifetime of the type.
    /// </summary>
    static SWIGWStringDelegate wstringDelegate = new SWIGWStringDelegate(CreateWString);

    [DllImport("nanolib_csharp", EntryPoint="SWIGRegisterWStringCallback_nanolib_csharp")]
    public static extern void SWIGRegisterWStringCallback_nanolib(SWIGWStringDelegate wstringDelegate);

    /// <summary>
    /// Reads UTF-16 code units from the pointer up to the first zero terminator. For example, a
    /// buffer holding 'A', 'B', 0 yields "AB". Marshal.PtrToStringUni returns null for IntPtr.Zero,
    /// so a null wide string maps to a null managed string.
    /// </summary>
    static string CreateWString([MarshalAs(UnmanagedType.LPWStr)] IntPtr cString) {
      return Marshal.PtrToStringUni(cString);
    }

    /// <summary>
    /// Registration runs once, triggered by the swigWStringHelper field below.
    /// </summary>
    static SWIGWStringHelper() {
      SWIGRegisterWStringCallback_nanolib(wstringDelegate);
    }
  }

  /// <summary>
  /// Forces SWIGWStringHelper's static constructor through field initialization, the same way the
  /// two helpers above are set up.
  /// </summary>
  protected static SWIGWStringHelper swigWStringHelper = new SWIGWStringHelper();

  
  /// <summary>
  /// Field accessors for imaxdiv_t, the C struct holding the quotient and remainder of a division
  /// with intmax_t operands. Both fields cross as long, which fixes them at 64 bits. jarg1 is the
  /// native struct. HandleRef keeps its managed wrapper alive during the call, so the wrapper
  /// cannot be finalized and the struct freed mid-call.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_imaxdiv_t_quot_set___")]
  public static extern void imaxdiv_t_quot_set(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_imaxdiv_t_quot_get___")]
  public static extern long imaxdiv_t_quot_get(HandleRef jarg1);

  /// <summary>
  /// The remainder setter and getter mirror the quotient pair above. Each call reads or writes one
  /// field of the same native struct and performs no arithmetic itself.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_imaxdiv_t_rem_set___")]
  public static extern void imaxdiv_t_rem_set(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_imaxdiv_t_rem_get___")]
  public static extern long imaxdiv_t_rem_get(HandleRef jarg1);

  /// <summary>
  /// Returns a raw pointer to a newly allocated native struct. The caller's wrapper owns it and
  /// must release it exactly once with delete_imaxdiv_t, passing the same pointer. Using the
  /// pointer after that call, or deleting it twice, touches freed native memory.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_imaxdiv_t___")]
  public static extern IntPtr new_imaxdiv_t();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_imaxdiv_t___")]
  public static extern void delete_imaxdiv_t(HandleRef jarg1);

  /// <summary>
  /// BusHardwareId constructors. The __SWIG_n suffix separates overloads because each P/Invoke
  /// entry point needs a unique name. Overload 0 takes four strings, overload 1 five, overload 2 an
  /// existing id and overload 3 nothing. Strings use the default CharSet, which is ANSI on Windows,
  /// so characters outside the active code page may not survive the trip.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHardwareId__SWIG_0___")]
  public static extern IntPtr new_BusHardwareId__SWIG_0(string jarg1, string jarg2, string jarg3, string jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHardwareId__SWIG_1___")]
  public static extern IntPtr new_BusHardwareId__SWIG_1(string jarg1, string jarg2, string jarg3, string jarg4, string jarg5);

  /// <summary>
  /// Releases a native BusHardwareId created by any of the four constructors. Each pointer returned
  /// by a constructor is released exactly once, through this call.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_BusHardwareId___")]
  public static extern void delete_BusHardwareId(HandleRef jarg1);

  /// <summary>
  /// jarg1 is the id to copy. Treat the returned pointer as a separate object that is released on
  /// its own with delete_BusHardwareId, independently of the source.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHardwareId__SWIG_2___")]
  public static extern IntPtr new_BusHardwareId__SWIG_2(HandleRef jarg1);

  /// <summary>
  /// Takes no arguments. The fields read through the getters below come from whatever the native
  /// default constructor sets.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHardwareId__SWIG_3___")]
  public static extern IntPtr new_BusHardwareId__SWIG_3();

  /// <summary>
  /// Each getter returns one field of the id as a managed string. For a string return, the
  /// marshaler copies the native characters into a managed string and then frees the native buffer
  /// with CoTaskMemFree. The native export must therefore allocate the returned buffer in a way
  /// CoTaskMemFree can release.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareId_getBusHardware___")]
  public static extern string BusHardwareId_getBusHardware(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareId_getProtocol___")]
  public static extern string BusHardwareId_getProtocol(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareId_getHardwareSpecifier___")]
  public static extern string BusHardwareId_getHardwareSpecifier(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareId_getExtraHardwareSpecifier___")]
  public static extern string BusHardwareId_getExtraHardwareSpecifier(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareId_getName___")]
  public static extern string BusHardwareId_getName(HandleRef jarg1);

  /// <summary>
  /// Compares the two native ids given as handles. A bool return uses the default 4-byte Win32 BOOL
  /// marshaling, where any nonzero value becomes true.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareId_equals___")]
  public static extern bool BusHardwareId_equals(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Returns the textual form of the id, with the same string return marshaling as the getters
  /// above.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareId_toString___")]
  public static extern string BusHardwareId_toString(HandleRef jarg1);

  /// <summary>
  /// Overload 0 creates an options object with no arguments. Overload 1 takes another options
  /// object by handle and returns a new pointer that must be deleted separately.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHardwareOptions__SWIG_0___")]
  public static extern IntPtr new_BusHardwareOptions__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHardwareOptions__SWIG_1___")]
  public static extern IntPtr new_BusHardwareOptions__SWIG_1(HandleRef jarg1);

  /// <summary>
  /// Adds one entry given as a key string and a value string. Numeric settings such as timeouts
  /// therefore travel as text through this call.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareOptions_addOption___")]
  public static extern void BusHardwareOptions_addOption(HandleRef jarg1, string jarg2, string jarg3);

  /// <summary>
  /// Returns the stored options as a raw pointer rather than a string, so the caller wraps it in a
  /// managed type to read the entries.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareOptions_getOptions___")]
  public static extern IntPtr BusHardwareOptions_getOptions(HandleRef jarg1);

  /// <summary>
  /// Compares two options objects with BOOL marshaling on the result. toString below returns a
  /// managed copy of the native text.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareOptions_equals___")]
  public static extern bool BusHardwareOptions_equals(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHardwareOptions_toString___")]
  public static extern string BusHardwareOptions_toString(HandleRef jarg1);

  /// <summary>
  /// Frees an options object. After this call, any HandleRef built from the same pointer refers to
  /// freed memory and must not be passed to the other BusHardwareOptions calls.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_BusHardwareOptions___")]
  public static extern void delete_BusHardwareOptions(HandleRef jarg1);

  /// <summary>
  /// DeviceId constructors. Overload 0 takes a BusHardwareId handle, a uint number and a string.
  /// Overload 1 adds a further handle and a further string. Overload 2 copies an existing DeviceId,
  /// and overload 3 takes nothing. The uint maps to a 32-bit unsigned native value.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_DeviceId__SWIG_0___")]
  public static extern IntPtr new_DeviceId__SWIG_0(HandleRef jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_DeviceId__SWIG_1___")]
  public static extern IntPtr new_DeviceId__SWIG_1(HandleRef jarg1, uint jarg2, string jarg3, HandleRef jarg4, string jarg5);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_DeviceId__SWIG_2___")]
  public static extern IntPtr new_DeviceId__SWIG_2(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_DeviceId__SWIG_3___")]
  public static extern IntPtr new_DeviceId__SWIG_3();

  /// <summary>
  /// Returns the embedded BusHardwareId as a raw pointer, not as a string. getExtraId below also
  /// returns a pointer, while getDescription and getExtraStringId come back as managed strings.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceId_getBusHardwareId___")]
  public static extern IntPtr DeviceId_getBusHardwareId(HandleRef jarg1);

  /// <summary>
  /// The device number comes back as a 32-bit unsigned value, the same type the constructors
  /// accept.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceId_getDeviceId___")]
  public static extern uint DeviceId_getDeviceId(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceId_getDescription___")]
  public static extern string DeviceId_getDescription(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceId_getExtraId___")]
  public static extern IntPtr DeviceId_getExtraId(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceId_getExtraStringId___")]
  public static extern string DeviceId_getExtraStringId(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceId_toString___")]
  public static extern string DeviceId_toString(HandleRef jarg1);

  /// <summary>
  /// Compares two DeviceIds given as handles. The result uses 4-byte BOOL marshaling, like
  /// BusHardwareId_equals.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceId_equals___")]
  public static extern bool DeviceId_equals(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Releases a DeviceId created by any of its four constructors. The BusHardwareId handle passed
  /// to a constructor is a separate object with its own delete call.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_DeviceId___")]
  public static extern void delete_DeviceId(HandleRef jarg1);

  /// <summary>
  /// Static conversions that take no object handle. Enumerations cross as int and raw codes as uint
  /// or ushort. uintToObjectCode turns a 32-bit raw code into an object-code enumeration value.
  /// isNumericDataType and isComplexDataType test a data-type enumeration value.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_uintToObjectCode___")]
  public static extern int OdTypesHelper_uintToObjectCode(uint jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_isNumericDataType___")]
  public static extern bool OdTypesHelper_isNumericDataType(int jarg1);

  /// <summary>
  /// These two tests take a 16-bit object dictionary index, so the full index range 0 to 65535 can
  /// be passed without narrowing.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_isDefstructIndex___")]
  public static extern bool OdTypesHelper_isDefstructIndex(ushort jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_isDeftypeIndex___")]
  public static extern bool OdTypesHelper_isDeftypeIndex(ushort jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_isComplexDataType___")]
  public static extern bool OdTypesHelper_isComplexDataType(int jarg1);

  /// <summary>
  /// Takes a ushort despite the uint in its name. Callers holding a uint code must narrow it first,
  /// and values above 65535 do not fit.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_uintToObjectEntryDataType___")]
  public static extern int OdTypesHelper_uintToObjectEntryDataType(ushort jarg1);

  /// <summary>
  /// Converts an int data-type enumeration value to its textual name. stringToObjectEntryDatatype
  /// converts the other way; note the lowercase t in its entry point, which must match the native
  /// export exactly. objectEntryDataTypeBitLength returns a width in bits as uint.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_objectEntryDataTypeToString___")]
  public static extern string OdTypesHelper_objectEntryDataTypeToString(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_stringToObjectEntryDatatype___")]
  public static extern int OdTypesHelper_stringToObjectEntryDatatype(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdTypesHelper_objectEntryDataTypeBitLength___")]
  public static extern uint OdTypesHelper_objectEntryDataTypeBitLength(int jarg1);

  /// <summary>
  /// A parameterless getter for a native integer constant. Each call reads the value afresh;
  /// nothing is cached here.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_LANBENIA_VENDOR_ID_get___")]
  public static extern int LANBENIA_VENDOR_ID_get();

  /// <summary>
  /// Each CanOpenNmtState getter reads one member of the native object in jarg1 and returns it as a
  /// string, so these states are represented as text rather than as integers. new_CanOpenNmtState
  /// and delete_CanOpenNmtState create and free such an object.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtState_STOPPED_get___")]
  public static extern string CanOpenNmtState_STOPPED_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtState_PRE_OPERATIONAL_get___")]
  public static extern string CanOpenNmtState_PRE_OPERATIONAL_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtState_OPERATIONAL_get___")]
  public static extern string CanOpenNmtState_OPERATIONAL_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtState_INITIALIZATION_get___")]
  public static extern string CanOpenNmtState_INITIALIZATION_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtState_UNKNOWN_get___")]
  public static extern string CanOpenNmtState_UNKNOWN_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_CanOpenNmtState___")]
  public static extern IntPtr new_CanOpenNmtState();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_CanOpenNmtState___")]
  public static extern void delete_CanOpenNmtState(HandleRef jarg1);

  /// <summary>
  /// Same layout for network management service commands. Five string members are read from the
  /// native object in jarg1, and new_ and delete_ manage that object.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtService_START_get___")]
  public static extern string CanOpenNmtService_START_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtService_STOP_get___")]
  public static extern string CanOpenNmtService_STOP_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtService_PRE_OPERATIONAL_get___")]
  public static extern string CanOpenNmtService_PRE_OPERATIONAL_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtService_RESET_get___")]
  public static extern string CanOpenNmtService_RESET_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanOpenNmtService_RESET_COMMUNICATION_get___")]
  public static extern string CanOpenNmtService_RESET_COMMUNICATION_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_CanOpenNmtService___")]
  public static extern IntPtr new_CanOpenNmtService();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_CanOpenNmtService___")]
  public static extern void delete_CanOpenNmtService(HandleRef jarg1);

  /// <summary>
  /// Same layout for EtherCAT states, with six string members read from the object in jarg1.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATState_NONE_get___")]
  public static extern string EtherCATState_NONE_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATState_INIT_get___")]
  public static extern string EtherCATState_INIT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATState_PRE_OPERATIONAL_get___")]
  public static extern string EtherCATState_PRE_OPERATIONAL_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATState_BOOT_get___")]
  public static extern string EtherCATState_BOOT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATState_SAFE_OPERATIONAL_get___")]
  public static extern string EtherCATState_SAFE_OPERATIONAL_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATState_OPERATIONAL_get___")]
  public static extern string EtherCATState_OPERATIONAL_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_EtherCATState___")]
  public static extern IntPtr new_EtherCATState();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_EtherCATState___")]
  public static extern void delete_EtherCATState(HandleRef jarg1);

  /// <summary>
  /// These three take no arguments and return a raw pointer, giving access to an instance without
  /// going through new_CanOpenNmtState, new_CanOpenNmtService or new_EtherCATState.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_canOpenNmtState_get___")]
  public static extern IntPtr canOpenNmtState_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_canOpenNmtService_get___")]
  public static extern IntPtr canOpenNmtService_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATStates_get___")]
  public static extern IntPtr EtherCATStates_get();

  /// <summary>
  /// Result is the base that the SWIGUpcast functions at the end convert each Result type to.
  /// hasError reports whether an error is set. getError gives the text, getErrorCode an int
  /// enumeration value and getExErrorCode an additional unsigned code. Only a delete entry and
  /// these accessors exist for the base itself.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_Result___")]
  public static extern void delete_Result(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Result_hasError___")]
  public static extern bool Result_hasError(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Result_getError___")]
  public static extern string Result_getError(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Result_getErrorCode___")]
  public static extern int Result_getErrorCode(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Result_getExErrorCode___")]
  public static extern uint Result_getExErrorCode(HandleRef jarg1);

  /// <summary>
  /// ResultVoid constructors. Overload 0 takes no arguments and 1 an error string. Overload 2 takes
  /// an int code and a string, 3 an int code, a uint extended code and a string, and 4 another
  /// result to copy. In most families below, overload 0 instead carries the value, and the error
  /// forms keep these numbers.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultVoid__SWIG_0___")]
  public static extern IntPtr new_ResultVoid__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultVoid__SWIG_1___")]
  public static extern IntPtr new_ResultVoid__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultVoid__SWIG_2___")]
  public static extern IntPtr new_ResultVoid__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultVoid__SWIG_3___")]
  public static extern IntPtr new_ResultVoid__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultVoid__SWIG_4___")]
  public static extern IntPtr new_ResultVoid__SWIG_4(HandleRef jarg1);

  /// <summary>
  /// Frees a ResultVoid. Every pointer returned by an operation that produces a result must be
  /// wrapped and released once, through the delete call of its own type.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultVoid___")]
  public static extern void delete_ResultVoid(HandleRef jarg1);

  /// <summary>
  /// ResultInt carries a 64-bit value. Overload 0 stores the long, and overloads 1 to 4 mirror
  /// ResultVoid's error and copy forms. getResult below returns the long.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultInt__SWIG_0___")]
  public static extern IntPtr new_ResultInt__SWIG_0(long jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultInt__SWIG_1___")]
  public static extern IntPtr new_ResultInt__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultInt__SWIG_2___")]
  public static extern IntPtr new_ResultInt__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultInt__SWIG_3___")]
  public static extern IntPtr new_ResultInt__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultInt__SWIG_4___")]
  public static extern IntPtr new_ResultInt__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultInt___")]
  public static extern void delete_ResultInt(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultInt_getResult___")]
  public static extern long ResultInt_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultString has four constructors with shifted numbering. Overload 0 takes a string and a
  /// bool, so the error forms move down by one: 1 is code and string, 2 is code, extended code and
  /// string, and 3 is a copy. Code that picks an overload by suffix must not assume ResultInt's
  /// numbering here.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultString__SWIG_0___")]
  public static extern IntPtr new_ResultString__SWIG_0(string jarg1, bool jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultString__SWIG_1___")]
  public static extern IntPtr new_ResultString__SWIG_1(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultString__SWIG_2___")]
  public static extern IntPtr new_ResultString__SWIG_2(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultString__SWIG_3___")]
  public static extern IntPtr new_ResultString__SWIG_3(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultString___")]
  public static extern void delete_ResultString(HandleRef jarg1);

  /// <summary>
  /// The string is copied into a managed string by the marshaler on return. The native buffer is
  /// released the same way as for the other string-returning calls.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultString_getResult___")]
  public static extern string ResultString_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultArrayInt takes its value as a handle to a native vector rather than a managed array, so
  /// callers build the vector first. Overloads 0 and 4 both take a single HandleRef, and only the
  /// suffix tells a value from a copy source. The same holds for every handle-valued result family
  /// below.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayInt__SWIG_0___")]
  public static extern IntPtr new_ResultArrayInt__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayInt__SWIG_1___")]
  public static extern IntPtr new_ResultArrayInt__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayInt__SWIG_2___")]
  public static extern IntPtr new_ResultArrayInt__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayInt__SWIG_3___")]
  public static extern IntPtr new_ResultArrayInt__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayInt__SWIG_4___")]
  public static extern IntPtr new_ResultArrayInt__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultArrayInt___")]
  public static extern void delete_ResultArrayInt(HandleRef jarg1);

  /// <summary>
  /// Returns the vector as a raw pointer, to be wrapped by the caller. It is not a managed array,
  /// so elements are read through the vector accessors further down.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultArrayInt_getResult___")]
  public static extern IntPtr ResultArrayInt_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultArrayByte follows the ResultArrayInt pattern with a byte vector. Overload 0 takes the
  /// value handle and 4 a copy source.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayByte__SWIG_0___")]
  public static extern IntPtr new_ResultArrayByte__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayByte__SWIG_1___")]
  public static extern IntPtr new_ResultArrayByte__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayByte__SWIG_2___")]
  public static extern IntPtr new_ResultArrayByte__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayByte__SWIG_3___")]
  public static extern IntPtr new_ResultArrayByte__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultArrayByte__SWIG_4___")]
  public static extern IntPtr new_ResultArrayByte__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultArrayByte___")]
  public static extern void delete_ResultArrayByte(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultArrayByte_getResult___")]
  public static extern IntPtr ResultArrayByte_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultBusHwIds follows the same pattern. The value handle refers to a vector of BusHardwareId
  /// objects, and getResult returns it as a raw pointer.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultBusHwIds__SWIG_0___")]
  public static extern IntPtr new_ResultBusHwIds__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultBusHwIds__SWIG_1___")]
  public static extern IntPtr new_ResultBusHwIds__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultBusHwIds__SWIG_2___")]
  public static extern IntPtr new_ResultBusHwIds__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultBusHwIds__SWIG_3___")]
  public static extern IntPtr new_ResultBusHwIds__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultBusHwIds__SWIG_4___")]
  public static extern IntPtr new_ResultBusHwIds__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultBusHwIds___")]
  public static extern void delete_ResultBusHwIds(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultBusHwIds_getResult___")]
  public static extern IntPtr ResultBusHwIds_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultDeviceId carries a single DeviceId by handle. The numbering matches ResultArrayInt: 0 is
  /// the value, 1 to 3 are the error forms and 4 is a copy.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceId__SWIG_0___")]
  public static extern IntPtr new_ResultDeviceId__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceId__SWIG_1___")]
  public static extern IntPtr new_ResultDeviceId__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceId__SWIG_2___")]
  public static extern IntPtr new_ResultDeviceId__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceId__SWIG_3___")]
  public static extern IntPtr new_ResultDeviceId__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceId__SWIG_4___")]
  public static extern IntPtr new_ResultDeviceId__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultDeviceId___")]
  public static extern void delete_ResultDeviceId(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultDeviceId_getResult___")]
  public static extern IntPtr ResultDeviceId_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultDeviceIds carries a vector of DeviceId objects, again with the value and copy overloads
  /// both taking one handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceIds__SWIG_0___")]
  public static extern IntPtr new_ResultDeviceIds__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceIds__SWIG_1___")]
  public static extern IntPtr new_ResultDeviceIds__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceIds__SWIG_2___")]
  public static extern IntPtr new_ResultDeviceIds__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceIds__SWIG_3___")]
  public static extern IntPtr new_ResultDeviceIds__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceIds__SWIG_4___")]
  public static extern IntPtr new_ResultDeviceIds__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultDeviceIds___")]
  public static extern void delete_ResultDeviceIds(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultDeviceIds_getResult___")]
  public static extern IntPtr ResultDeviceIds_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultDeviceHandle is the one result whose value crosses as a struct. Overload 0 takes the
  /// DeviceHandle by ref, passing its address, and getResult returns a DeviceHandle by value. The
  /// managed struct's layout must therefore match the native one field for field.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceHandle__SWIG_0___")]
  public static extern IntPtr new_ResultDeviceHandle__SWIG_0(ref Nlc.DeviceHandle jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceHandle__SWIG_1___")]
  public static extern IntPtr new_ResultDeviceHandle__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceHandle__SWIG_2___")]
  public static extern IntPtr new_ResultDeviceHandle__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceHandle__SWIG_3___")]
  public static extern IntPtr new_ResultDeviceHandle__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultDeviceHandle__SWIG_4___")]
  public static extern IntPtr new_ResultDeviceHandle__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultDeviceHandle___")]
  public static extern void delete_ResultDeviceHandle(HandleRef jarg1);

  /// <summary>
  /// Returns the struct by value, so the caller gets its own copy. Nothing ties it to the lifetime
  /// of the result object after the call.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultDeviceHandle_getResult___")]
  public static extern Nlc.DeviceHandle ResultDeviceHandle_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultConnectionState stores and returns its value as an int enumeration value, both in
  /// overload 0 and in getResult.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultConnectionState__SWIG_0___")]
  public static extern IntPtr new_ResultConnectionState__SWIG_0(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultConnectionState__SWIG_1___")]
  public static extern IntPtr new_ResultConnectionState__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultConnectionState__SWIG_2___")]
  public static extern IntPtr new_ResultConnectionState__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultConnectionState__SWIG_3___")]
  public static extern IntPtr new_ResultConnectionState__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultConnectionState__SWIG_4___")]
  public static extern IntPtr new_ResultConnectionState__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultConnectionState___")]
  public static extern void delete_ResultConnectionState(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultConnectionState_getResult___")]
  public static extern int ResultConnectionState_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultObjectEntry uses the handle-valued pattern: overload 0 takes the entry by handle, 4
  /// copies a result, and getResult returns a raw pointer.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectEntry__SWIG_0___")]
  public static extern IntPtr new_ResultObjectEntry__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectEntry__SWIG_1___")]
  public static extern IntPtr new_ResultObjectEntry__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectEntry__SWIG_2___")]
  public static extern IntPtr new_ResultObjectEntry__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectEntry__SWIG_3___")]
  public static extern IntPtr new_ResultObjectEntry__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectEntry__SWIG_4___")]
  public static extern IntPtr new_ResultObjectEntry__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultObjectEntry___")]
  public static extern void delete_ResultObjectEntry(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultObjectEntry_getResult___")]
  public static extern IntPtr ResultObjectEntry_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultObjectSubEntry follows the same numbering as ResultObjectEntry, with a sub-entry as the
  /// carried object.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectSubEntry__SWIG_0___")]
  public static extern IntPtr new_ResultObjectSubEntry__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectSubEntry__SWIG_1___")]
  public static extern IntPtr new_ResultObjectSubEntry__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectSubEntry__SWIG_2___")]
  public static extern IntPtr new_ResultObjectSubEntry__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectSubEntry__SWIG_3___")]
  public static extern IntPtr new_ResultObjectSubEntry__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectSubEntry__SWIG_4___")]
  public static extern IntPtr new_ResultObjectSubEntry__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultObjectSubEntry___")]
  public static extern void delete_ResultObjectSubEntry(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultObjectSubEntry_getResult___")]
  public static extern IntPtr ResultObjectSubEntry_getResult(HandleRef jarg1);

  /// <summary>
  /// ResultObjectDictionary follows the same numbering, with an object dictionary as the carried
  /// object.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectDictionary__SWIG_0___")]
  public static extern IntPtr new_ResultObjectDictionary__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectDictionary__SWIG_1___")]
  public static extern IntPtr new_ResultObjectDictionary__SWIG_1(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectDictionary__SWIG_2___")]
  public static extern IntPtr new_ResultObjectDictionary__SWIG_2(int jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectDictionary__SWIG_3___")]
  public static extern IntPtr new_ResultObjectDictionary__SWIG_3(int jarg1, uint jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultObjectDictionary__SWIG_4___")]
  public static extern IntPtr new_ResultObjectDictionary__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultObjectDictionary___")]
  public static extern void delete_ResultObjectDictionary(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultObjectDictionary_getResult___")]
  public static extern IntPtr ResultObjectDictionary_getResult(HandleRef jarg1);

  /// <summary>
  /// NlcCallback: new_NlcCallback creates the native object, and director_connect attaches a
  /// managed delegate so native calls can reach managed code. The delegate must stay reachable, for
  /// example in a field of the owning wrapper, for as long as native code may call it. Otherwise it
  /// can be collected and the stored function pointer would dangle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_NlcCallback___")]
  public static extern void delete_NlcCallback(HandleRef jarg1);

  /// <summary>
  /// Calls the native callback entry with no arguments and returns a raw pointer to a result, which
  /// the caller wraps and deletes.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcCallback_callback___")]
  public static extern IntPtr NlcCallback_callback(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_NlcCallback___")]
  public static extern IntPtr new_NlcCallback();

  /// <summary>
  /// The delegate is marshaled as a function pointer for the duration of this call only. Keeping it
  /// alive afterwards is the caller's job, as described above.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcCallback_director_connect___")]
  public static extern void NlcCallback_director_connect(HandleRef jarg1, NlcCallback.SwigDelegateNlcCallback_0 delegate0);

  /// <summary>
  /// NlcDataTransferCallback uses the same pattern: create, connect a delegate, delete. Its
  /// callback entry takes two ints and returns a raw result pointer.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_NlcDataTransferCallback___")]
  public static extern void delete_NlcDataTransferCallback(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcDataTransferCallback_callback___")]
  public static extern IntPtr NlcDataTransferCallback_callback(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_NlcDataTransferCallback___")]
  public static extern IntPtr new_NlcDataTransferCallback();

  /// <summary>
  /// As with NlcCallback, the managed delegate passed here must outlive every native call that can
  /// reach it.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcDataTransferCallback_director_connect___")]
  public static extern void NlcDataTransferCallback_director_connect(HandleRef jarg1, NlcDataTransferCallback.SwigDelegateNlcDataTransferCallback_0 delegate0);

  /// <summary>
  /// NlcScanBusCallback uses the same pattern. Its callback entry takes an int, an object handle
  /// and another int, and returns a raw result pointer.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_NlcScanBusCallback___")]
  public static extern void delete_NlcScanBusCallback(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcScanBusCallback_callback___")]
  public static extern IntPtr NlcScanBusCallback_callback(HandleRef jarg1, int jarg2, HandleRef jarg3, int jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_NlcScanBusCallback___")]
  public static extern IntPtr new_NlcScanBusCallback();

  /// <summary>
  /// Connects the managed delegate; its reachability rule is the same as for the other callback
  /// types.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NlcScanBusCallback_director_connect___")]
  public static extern void NlcScanBusCallback_director_connect(HandleRef jarg1, NlcScanBusCallback.SwigDelegateNlcScanBusCallback_0 delegate0);

  /// <summary>
  /// OdLibrary: getObjectDictionaryCount returns a uint, and getObjectDictionary takes a uint
  /// index. Both add functions and getObjectDictionary return raw result pointers that the caller
  /// wraps and deletes.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_OdLibrary___")]
  public static extern void delete_OdLibrary(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdLibrary_getObjectDictionaryCount___")]
  public static extern uint OdLibrary_getObjectDictionaryCount(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdLibrary_getObjectDictionary___")]
  public static extern IntPtr OdLibrary_getObjectDictionary(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// The file path uses the default CharSet, which is ANSI on Windows, so a path with characters
  /// outside the active code page may not reach native code intact. addObjectDictionary overload 0
  /// takes a handle and a string, and overload 1 only the handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdLibrary_addObjectDictionaryFromFile___")]
  public static extern IntPtr OdLibrary_addObjectDictionaryFromFile(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdLibrary_addObjectDictionary__SWIG_0___")]
  public static extern IntPtr OdLibrary_addObjectDictionary__SWIG_0(HandleRef jarg1, HandleRef jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdLibrary_addObjectDictionary__SWIG_1___")]
  public static extern IntPtr OdLibrary_addObjectDictionary__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// ProfinetDevice field accessors. Name and vendor are strings, and the MAC address is a native
  /// MacAddress object passed by handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_deviceName_set___")]
  public static extern void ProfinetDevice_deviceName_set(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_deviceName_get___")]
  public static extern string ProfinetDevice_deviceName_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_deviceVendor_set___")]
  public static extern void ProfinetDevice_deviceVendor_set(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_deviceVendor_get___")]
  public static extern string ProfinetDevice_deviceVendor_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_macAddress_set___")]
  public static extern void ProfinetDevice_macAddress_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_macAddress_get___")]
  public static extern IntPtr ProfinetDevice_macAddress_get(HandleRef jarg1);

  /// <summary>
  /// The address, mask and gateway are each a 32-bit unsigned integer. Their byte order is whatever
  /// the native library uses; nothing in these calls converts it.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_ipAddress_set___")]
  public static extern void ProfinetDevice_ipAddress_set(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_ipAddress_get___")]
  public static extern uint ProfinetDevice_ipAddress_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_netMask_set___")]
  public static extern void ProfinetDevice_netMask_set(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_netMask_get___")]
  public static extern uint ProfinetDevice_netMask_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_defaultGateway_set___")]
  public static extern void ProfinetDevice_defaultGateway_set(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDevice_defaultGateway_get___")]
  public static extern uint ProfinetDevice_defaultGateway_get(HandleRef jarg1);

  /// <summary>
  /// Creates a ProfinetDevice with no arguments; delete_ProfinetDevice releases it.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ProfinetDevice___")]
  public static extern IntPtr new_ProfinetDevice();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ProfinetDevice___")]
  public static extern void delete_ProfinetDevice(HandleRef jarg1);

  /// <summary>
  /// ResultProfinetDevices uses its own numbering. Overloads 0 and 1 both take a single handle, 2
  /// takes a string, an int and a uint, 3 a string and an int, and 4 only a string. Here the
  /// message comes first, the reverse of ResultVoid's code-then-message order, so check each
  /// signature rather than copying arguments between families.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultProfinetDevices__SWIG_0___")]
  public static extern IntPtr new_ResultProfinetDevices__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultProfinetDevices__SWIG_1___")]
  public static extern IntPtr new_ResultProfinetDevices__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultProfinetDevices__SWIG_2___")]
  public static extern IntPtr new_ResultProfinetDevices__SWIG_2(string jarg1, int jarg2, uint jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultProfinetDevices__SWIG_3___")]
  public static extern IntPtr new_ResultProfinetDevices__SWIG_3(string jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultProfinetDevices__SWIG_4___")]
  public static extern IntPtr new_ResultProfinetDevices__SWIG_4(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultProfinetDevices_getResult___")]
  public static extern IntPtr ResultProfinetDevices_getResult(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultProfinetDevices___")]
  public static extern void delete_ResultProfinetDevices(HandleRef jarg1);

  /// <summary>
  /// ProfinetDCP: the scan and response timeouts are uint values, each with a getter and a setter.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ProfinetDCP___")]
  public static extern void delete_ProfinetDCP(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_getScanTimeout___")]
  public static extern uint ProfinetDCP_getScanTimeout(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_setScanTimeout___")]
  public static extern void ProfinetDCP_setScanTimeout(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_getResponseTimeout___")]
  public static extern uint ProfinetDCP_getResponseTimeout(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_setResponseTimeout___")]
  public static extern void ProfinetDCP_setResponseTimeout(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// The remaining operations take one or two object handles after the DCP object and return raw
  /// result pointers. setupProfinetDevice adds a bool, marshaled as a 4-byte BOOL.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_isServiceAvailable___")]
  public static extern IntPtr ProfinetDCP_isServiceAvailable(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_scanProfinetDevices___")]
  public static extern IntPtr ProfinetDCP_scanProfinetDevices(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_setupProfinetDevice___")]
  public static extern IntPtr ProfinetDCP_setupProfinetDevice(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, bool jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_resetProfinetDevice___")]
  public static extern IntPtr ProfinetDCP_resetProfinetDevice(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_blinkProfinetDevice___")]
  public static extern IntPtr ProfinetDCP_blinkProfinetDevice(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDCP_validateProfinetDeviceIp___")]
  public static extern IntPtr ProfinetDCP_validateProfinetDeviceIp(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  /// <summary>
  /// ResultSamplerState numbering. Overload 0 takes the int state value, 1 a message with an int
  /// code and a uint extended code, 2 a message and code, and 3 the message alone. Overloads 4 and
  /// 5 each take a single handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSamplerState__SWIG_0___")]
  public static extern IntPtr new_ResultSamplerState__SWIG_0(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSamplerState__SWIG_1___")]
  public static extern IntPtr new_ResultSamplerState__SWIG_1(string jarg1, int jarg2, uint jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSamplerState__SWIG_2___")]
  public static extern IntPtr new_ResultSamplerState__SWIG_2(string jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSamplerState__SWIG_3___")]
  public static extern IntPtr new_ResultSamplerState__SWIG_3(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSamplerState__SWIG_4___")]
  public static extern IntPtr new_ResultSamplerState__SWIG_4(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSamplerState__SWIG_5___")]
  public static extern IntPtr new_ResultSamplerState__SWIG_5(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultSamplerState___")]
  public static extern void delete_ResultSamplerState(HandleRef jarg1);

  /// <summary>
  /// The state comes back as an int enumeration value.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultSamplerState_getResult___")]
  public static extern int ResultSamplerState_getResult(HandleRef jarg1);

  /// <summary>
  /// SamplerTrigger: condition is an int enumeration value and value is a uint.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerTrigger_condition_set___")]
  public static extern void SamplerTrigger_condition_set(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerTrigger_condition_get___")]
  public static extern int SamplerTrigger_condition_get(HandleRef jarg1);

  /// <summary>
  /// The address setter passes OdIndex by ref, which sends its address. The getter returns a raw
  /// pointer rather than an OdIndex value, so the two are not symmetric.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerTrigger_address_set___")]
  public static extern void SamplerTrigger_address_set(HandleRef jarg1, ref OdIndex jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerTrigger_address_get___")]
  public static extern IntPtr SamplerTrigger_address_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerTrigger_value_set___")]
  public static extern void SamplerTrigger_value_set(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerTrigger_value_get___")]
  public static extern uint SamplerTrigger_value_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SamplerTrigger___")]
  public static extern IntPtr new_SamplerTrigger();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SamplerTrigger___")]
  public static extern void delete_SamplerTrigger(HandleRef jarg1);

  /// <summary>
  /// SamplerConfiguration: version is a per-instance field. SAMPLER_CONFIGURATION_VERSION_get takes
  /// no handle and reads a uint constant of the same type, so the two can be compared directly.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_version_set___")]
  public static extern void SamplerConfiguration_version_set(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_version_get___")]
  public static extern uint SamplerConfiguration_version_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_SAMPLER_CONFIGURATION_VERSION_get___")]
  public static extern uint SamplerConfiguration_SAMPLER_CONFIGURATION_VERSION_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_mode_set___")]
  public static extern void SamplerConfiguration_mode_set(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_mode_get___")]
  public static extern int SamplerConfiguration_mode_get(HandleRef jarg1);

  /// <summary>
  /// The bool crosses as a 4-byte BOOL. periodMilliseconds is a ushort, limited to 0 to 65535,
  /// while durationMilliseconds is a uint. For example, a period of 70000 would wrap to 4464 under
  /// an unchecked cast to ushort.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_usingSoftwareImplementation_set___")]
  public static extern void SamplerConfiguration_usingSoftwareImplementation_set(HandleRef jarg1, bool jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_usingSoftwareImplementation_get___")]
  public static extern bool SamplerConfiguration_usingSoftwareImplementation_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_periodMilliseconds_set___")]
  public static extern void SamplerConfiguration_periodMilliseconds_set(HandleRef jarg1, ushort jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_periodMilliseconds_get___")]
  public static extern ushort SamplerConfiguration_periodMilliseconds_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_durationMilliseconds_set___")]
  public static extern void SamplerConfiguration_durationMilliseconds_set(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_durationMilliseconds_get___")]
  public static extern uint SamplerConfiguration_durationMilliseconds_get(HandleRef jarg1);

  /// <summary>
  /// preTriggerNumberOfSamples is also a ushort, so counts above 65535 cannot be expressed through
  /// this setter.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_preTriggerNumberOfSamples_set___")]
  public static extern void SamplerConfiguration_preTriggerNumberOfSamples_set(HandleRef jarg1, ushort jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_preTriggerNumberOfSamples_get___")]
  public static extern ushort SamplerConfiguration_preTriggerNumberOfSamples_get(HandleRef jarg1);

  /// <summary>
  /// startTrigger and stopTrigger are set from a SamplerTrigger handle and read back as raw
  /// pointers. trackedAddresses is set and read the same way, and MAX_TRACKED_ADDRESSES_get reads a
  /// static uint constant without any handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_startTrigger_set___")]
  public static extern void SamplerConfiguration_startTrigger_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_startTrigger_get___")]
  public static extern IntPtr SamplerConfiguration_startTrigger_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_stopTrigger_set___")]
  public static extern void SamplerConfiguration_stopTrigger_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_stopTrigger_get___")]
  public static extern IntPtr SamplerConfiguration_stopTrigger_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_trackedAddresses_set___")]
  public static extern void SamplerConfiguration_trackedAddresses_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_trackedAddresses_get___")]
  public static extern IntPtr SamplerConfiguration_trackedAddresses_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerConfiguration_MAX_TRACKED_ADDRESSES_get___")]
  public static extern uint SamplerConfiguration_MAX_TRACKED_ADDRESSES_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SamplerConfiguration___")]
  public static extern IntPtr new_SamplerConfiguration();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SamplerConfiguration___")]
  public static extern void delete_SamplerConfiguration(HandleRef jarg1);

  /// <summary>
  /// SampledValue holds a signed 64-bit value and an unsigned 64-bit collectTimeMsec, each with a
  /// setter and a getter on the native object.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValue_value_set___")]
  public static extern void SampledValue_value_set(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValue_value_get___")]
  public static extern long SampledValue_value_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValue_collectTimeMsec_set___")]
  public static extern void SampledValue_collectTimeMsec_set(HandleRef jarg1, ulong jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValue_collectTimeMsec_get___")]
  public static extern ulong SampledValue_collectTimeMsec_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampledValue___")]
  public static extern IntPtr new_SampledValue();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SampledValue___")]
  public static extern void delete_SampledValue(HandleRef jarg1);

  /// <summary>
  /// SampleData: iterationNumber is a ulong, and sampledValues is set and read through handles to a
  /// native vector.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleData_iterationNumber_set___")]
  public static extern void SampleData_iterationNumber_set(HandleRef jarg1, ulong jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleData_iterationNumber_get___")]
  public static extern ulong SampleData_iterationNumber_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleData_sampledValues_set___")]
  public static extern void SampleData_sampledValues_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleData_sampledValues_get___")]
  public static extern IntPtr SampleData_sampledValues_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampleData___")]
  public static extern IntPtr new_SampleData();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SampleData___")]
  public static extern void delete_SampleData(HandleRef jarg1);

  /// <summary>
  /// ResultSampleDataArray has seven constructors. Overload 0 takes no arguments and 1 a handle.
  /// Overload 2 takes a message, code and extended code, 3 a message and code, and 4 a message
  /// alone. Overloads 5 and 6 each take one handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSampleDataArray__SWIG_0___")]
  public static extern IntPtr new_ResultSampleDataArray__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSampleDataArray__SWIG_1___")]
  public static extern IntPtr new_ResultSampleDataArray__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSampleDataArray__SWIG_2___")]
  public static extern IntPtr new_ResultSampleDataArray__SWIG_2(string jarg1, int jarg2, uint jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSampleDataArray__SWIG_3___")]
  public static extern IntPtr new_ResultSampleDataArray__SWIG_3(string jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSampleDataArray__SWIG_4___")]
  public static extern IntPtr new_ResultSampleDataArray__SWIG_4(string jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSampleDataArray__SWIG_5___")]
  public static extern IntPtr new_ResultSampleDataArray__SWIG_5(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ResultSampleDataArray__SWIG_6___")]
  public static extern IntPtr new_ResultSampleDataArray__SWIG_6(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ResultSampleDataArray___")]
  public static extern void delete_ResultSampleDataArray(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultSampleDataArray_getResult___")]
  public static extern IntPtr ResultSampleDataArray_getResult(HandleRef jarg1);

  /// <summary>
  /// SamplerNotify uses the same director pattern as the callback types. notify takes a handle, an
  /// int, a second handle and a long.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SamplerNotify___")]
  public static extern void delete_SamplerNotify(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerNotify_notify___")]
  public static extern void SamplerNotify_notify(HandleRef jarg1, HandleRef jarg2, int jarg3, HandleRef jarg4, long jarg5);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SamplerNotify___")]
  public static extern IntPtr new_SamplerNotify();

  /// <summary>
  /// The delegate attached here must stay reachable for as long as the native object may call
  /// notify.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerNotify_director_connect___")]
  public static extern void SamplerNotify_director_connect(HandleRef jarg1, SamplerNotify.SwigDelegateSamplerNotify_0 delegate0);

  /// <summary>
  /// SamplerInterface: every operation takes the device as a DeviceHandle passed by value, which
  /// copies the struct, and returns a raw result pointer.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SamplerInterface___")]
  public static extern void delete_SamplerInterface(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerInterface_configure___")]
  public static extern IntPtr SamplerInterface_configure(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3);

  /// <summary>
  /// start takes, after the device, a further handle and a long.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerInterface_start___")]
  public static extern IntPtr SamplerInterface_start(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, long jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerInterface_getData___")]
  public static extern IntPtr SamplerInterface_getData(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerInterface_stop___")]
  public static extern IntPtr SamplerInterface_stop(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerInterface_getState___")]
  public static extern IntPtr SamplerInterface_getState(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SamplerInterface_getLastError___")]
  public static extern IntPtr SamplerInterface_getLastError(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  /// <summary>
  /// ObjectDictionary: reads and writes address an entry with an OdIndex passed by value.
  /// getObjectEntry and readNumberArray take a bare 16-bit index instead. writeNumber sends the
  /// value as long, and writeBytes takes a handle to a native byte vector.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ObjectDictionary___")]
  public static extern IntPtr new_ObjectDictionary();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ObjectDictionary___")]
  public static extern void delete_ObjectDictionary(HandleRef jarg1);

  /// <summary>
  /// getXmlFileName and getDeviceHandle return raw result pointers rather than a string and a
  /// struct, so the caller unwraps them through the Result accessors.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_getXmlFileName___")]
  public static extern IntPtr ObjectDictionary_getXmlFileName(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_getDeviceHandle___")]
  public static extern IntPtr ObjectDictionary_getDeviceHandle(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_getObject___")]
  public static extern IntPtr ObjectDictionary_getObject(HandleRef jarg1, Nlc.OdIndex jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_getObjectEntry___")]
  public static extern IntPtr ObjectDictionary_getObjectEntry(HandleRef jarg1, ushort jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_readNumber___")]
  public static extern IntPtr ObjectDictionary_readNumber(HandleRef jarg1, Nlc.OdIndex jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_readString___")]
  public static extern IntPtr ObjectDictionary_readString(HandleRef jarg1, Nlc.OdIndex jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_readBytes___")]
  public static extern IntPtr ObjectDictionary_readBytes(HandleRef jarg1, Nlc.OdIndex jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_writeNumber___")]
  public static extern IntPtr ObjectDictionary_writeNumber(HandleRef jarg1, Nlc.OdIndex jarg2, long jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_writeBytes___")]
  public static extern IntPtr ObjectDictionary_writeBytes(HandleRef jarg1, Nlc.OdIndex jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectDictionary_readNumberArray___")]
  public static extern IntPtr ObjectDictionary_readNumberArray(HandleRef jarg1, ushort jarg2);

  /// <summary>
  /// ObjectEntry metadata: getDataType, getObjectCode and getObjectSaveable return int enumeration
  /// values, and getPrivate uses 4-byte BOOL marshaling.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ObjectEntry___")]
  public static extern IntPtr new_ObjectEntry();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ObjectEntry___")]
  public static extern void delete_ObjectEntry(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getName___")]
  public static extern string ObjectEntry_getName(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getPrivate___")]
  public static extern bool ObjectEntry_getPrivate(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getIndex___")]
  public static extern ushort ObjectEntry_getIndex(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getDataType___")]
  public static extern int ObjectEntry_getDataType(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getObjectCode___")]
  public static extern int ObjectEntry_getObjectCode(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getObjectSaveable___")]
  public static extern int ObjectEntry_getObjectSaveable(HandleRef jarg1);

  /// <summary>
  /// getMaxSubIndex returns a byte and getSubEntry takes a byte, so sub-indices fit in 0 to 255.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getMaxSubIndex___")]
  public static extern byte ObjectEntry_getMaxSubIndex(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectEntry_getSubEntry___")]
  public static extern IntPtr ObjectEntry_getSubEntry(HandleRef jarg1, byte jarg2);

  /// <summary>
  /// ObjectSubEntry: getSubIndex is a byte and getBitLength a uint. getSdoAccess and getPdoAccess
  /// return int enumeration values.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ObjectSubEntry___")]
  public static extern IntPtr new_ObjectSubEntry();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ObjectSubEntry___")]
  public static extern void delete_ObjectSubEntry(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getName___")]
  public static extern string ObjectSubEntry_getName(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getSubIndex___")]
  public static extern byte ObjectSubEntry_getSubIndex(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getDataType___")]
  public static extern int ObjectSubEntry_getDataType(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getSdoAccess___")]
  public static extern int ObjectSubEntry_getSdoAccess(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getPdoAccess___")]
  public static extern int ObjectSubEntry_getPdoAccess(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getBitLength___")]
  public static extern uint ObjectSubEntry_getBitLength(HandleRef jarg1);

  /// <summary>
  /// The two default-value getters take an extra string argument and return raw result pointers.
  /// getDefaultValues takes no extra argument.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getDefaultValueAsNumeric___")]
  public static extern IntPtr ObjectSubEntry_getDefaultValueAsNumeric(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getDefaultValueAsString___")]
  public static extern IntPtr ObjectSubEntry_getDefaultValueAsString(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_getDefaultValues___")]
  public static extern IntPtr ObjectSubEntry_getDefaultValues(HandleRef jarg1);

  /// <summary>
  /// Read and write calls act on the sub-entry itself, with no index argument. writeNumber takes a
  /// long, and writeBytes takes a byte vector handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_readNumber___")]
  public static extern IntPtr ObjectSubEntry_readNumber(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_readString___")]
  public static extern IntPtr ObjectSubEntry_readString(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_readBytes___")]
  public static extern IntPtr ObjectSubEntry_readBytes(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_writeNumber___")]
  public static extern IntPtr ObjectSubEntry_writeNumber(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ObjectSubEntry_writeBytes___")]
  public static extern IntPtr ObjectSubEntry_writeBytes(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Global string constants that take no handle. Each call returns a fresh managed copy of the
  /// native text.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PROTOCOL_CANOPEN_get___")]
  public static extern string BUS_HARDWARE_ID_PROTOCOL_CANOPEN_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_IXXAT_get___")]
  public static extern string BUS_HARDWARE_ID_IXXAT_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_ZK_USB_CAN_get___")]
  public static extern string BUS_HARDWARE_ID_ZK_USB_CAN_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU_get___")]
  public static extern string BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_SERIAL_PORT_get___")]
  public static extern string BUS_HARDWARE_ID_SERIAL_PORT_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP_get___")]
  public static extern string BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PROTOCOL_MSC_get___")]
  public static extern string BUS_HARDWARE_ID_PROTOCOL_MSC_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_LANBENIA_VCP_get___")]
  public static extern string BUS_HARDWARE_ID_LANBENIA_VCP_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_USB_BUS_get___")]
  public static extern string BUS_HARDWARE_ID_USB_BUS_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP_get___")]
  public static extern string BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_NETWORK_get___")]
  public static extern string BUS_HARDWARE_ID_NETWORK_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API_get___")]
  public static extern string BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API_get();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BUS_HARDWARE_ID_PROTOCOL_ETHERCAT_get___")]
  public static extern string BUS_HARDWARE_ID_PROTOCOL_ETHERCAT_get();

  /// <summary>
  /// MacAddress constructors: overload 0 takes no arguments and overload 1 takes an existing
  /// MacAddress by handle. size returns a uint and empty uses BOOL marshaling.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_MacAddress__SWIG_0___")]
  public static extern IntPtr new_MacAddress__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_MacAddress__SWIG_1___")]
  public static extern IntPtr new_MacAddress__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_size___")]
  public static extern uint MacAddress_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_empty___")]
  public static extern bool MacAddress_empty(HandleRef jarg1);

  /// <summary>
  /// Fill takes one byte and Swap a second MacAddress handle. getitemcopy, getitem and setitem take
  /// an int position, and the Reverse overloads take either nothing or two ints.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_Fill___")]
  public static extern void MacAddress_Fill(HandleRef jarg1, byte jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_Swap___")]
  public static extern void MacAddress_Swap(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_getitemcopy___")]
  public static extern byte MacAddress_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_getitem___")]
  public static extern byte MacAddress_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_setitem___")]
  public static extern void MacAddress_setitem(HandleRef jarg1, int jarg2, byte jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_Reverse__SWIG_0___")]
  public static extern void MacAddress_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_MacAddress_Reverse__SWIG_1___")]
  public static extern void MacAddress_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_MacAddress___")]
  public static extern void delete_MacAddress(HandleRef jarg1);

  /// <summary>
  /// IntVector elements are long, 64 bits wide. Sizes and capacities are uint, while positions and
  /// counts are int, so positions beyond int.MaxValue cannot be expressed.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Clear___")]
  public static extern void IntVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Add___")]
  public static extern void IntVector_Add(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_size___")]
  public static extern uint IntVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_capacity___")]
  public static extern uint IntVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_reserve___")]
  public static extern void IntVector_reserve(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// Constructors: overload 0 takes no arguments, 1 another vector by handle, and 2 a single int.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_IntVector__SWIG_0___")]
  public static extern IntPtr new_IntVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_IntVector__SWIG_1___")]
  public static extern IntPtr new_IntVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_IntVector__SWIG_2___")]
  public static extern IntPtr new_IntVector__SWIG_2(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_getitemcopy___")]
  public static extern long IntVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_getitem___")]
  public static extern long IntVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_setitem___")]
  public static extern void IntVector_setitem(HandleRef jarg1, int jarg2, long jarg3);

  /// <summary>
  /// GetRange and Repeat return raw pointers to vectors for the caller to wrap and release with
  /// delete_IntVector. Repeat takes no vector handle, only a long and an int.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_AddRange___")]
  public static extern void IntVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_GetRange___")]
  public static extern IntPtr IntVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Insert___")]
  public static extern void IntVector_Insert(HandleRef jarg1, int jarg2, long jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_InsertRange___")]
  public static extern void IntVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_RemoveAt___")]
  public static extern void IntVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_RemoveRange___")]
  public static extern void IntVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Repeat___")]
  public static extern IntPtr IntVector_Repeat(long jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Reverse__SWIG_0___")]
  public static extern void IntVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Reverse__SWIG_1___")]
  public static extern void IntVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_SetRange___")]
  public static extern void IntVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  /// <summary>
  /// Contains, IndexOf, LastIndexOf and Remove take a long element value. IndexOf and LastIndexOf
  /// return an int position.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Contains___")]
  public static extern bool IntVector_Contains(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_IndexOf___")]
  public static extern int IntVector_IndexOf(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_LastIndexOf___")]
  public static extern int IntVector_LastIndexOf(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IntVector_Remove___")]
  public static extern bool IntVector_Remove(HandleRef jarg1, long jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_IntVector___")]
  public static extern void delete_IntVector(HandleRef jarg1);

  /// <summary>
  /// ByteVector has the same operations as IntVector with byte elements, including Contains,
  /// IndexOf, LastIndexOf and Remove.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Clear___")]
  public static extern void ByteVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Add___")]
  public static extern void ByteVector_Add(HandleRef jarg1, byte jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_size___")]
  public static extern uint ByteVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_capacity___")]
  public static extern uint ByteVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_reserve___")]
  public static extern void ByteVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ByteVector__SWIG_0___")]
  public static extern IntPtr new_ByteVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ByteVector__SWIG_1___")]
  public static extern IntPtr new_ByteVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ByteVector__SWIG_2___")]
  public static extern IntPtr new_ByteVector__SWIG_2(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_getitemcopy___")]
  public static extern byte ByteVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_getitem___")]
  public static extern byte ByteVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_setitem___")]
  public static extern void ByteVector_setitem(HandleRef jarg1, int jarg2, byte jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_AddRange___")]
  public static extern void ByteVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_GetRange___")]
  public static extern IntPtr ByteVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Insert___")]
  public static extern void ByteVector_Insert(HandleRef jarg1, int jarg2, byte jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_InsertRange___")]
  public static extern void ByteVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_RemoveAt___")]
  public static extern void ByteVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_RemoveRange___")]
  public static extern void ByteVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  /// <summary>
  /// Repeat builds a vector from a byte and an int without any existing vector handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Repeat___")]
  public static extern IntPtr ByteVector_Repeat(byte jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Reverse__SWIG_0___")]
  public static extern void ByteVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Reverse__SWIG_1___")]
  public static extern void ByteVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_SetRange___")]
  public static extern void ByteVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Contains___")]
  public static extern bool ByteVector_Contains(HandleRef jarg1, byte jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_IndexOf___")]
  public static extern int ByteVector_IndexOf(HandleRef jarg1, byte jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_LastIndexOf___")]
  public static extern int ByteVector_LastIndexOf(HandleRef jarg1, byte jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ByteVector_Remove___")]
  public static extern bool ByteVector_Remove(HandleRef jarg1, byte jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ByteVector___")]
  public static extern void delete_ByteVector(HandleRef jarg1);

  /// <summary>
  /// BusHWIdVector elements are BusHardwareId objects passed as handles and returned as raw
  /// pointers. There is no Contains, IndexOf or Remove here, so searching means reading elements
  /// one by one.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_Clear___")]
  public static extern void BusHWIdVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_Add___")]
  public static extern void BusHWIdVector_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_size___")]
  public static extern uint BusHWIdVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_capacity___")]
  public static extern uint BusHWIdVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_reserve___")]
  public static extern void BusHWIdVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHWIdVector__SWIG_0___")]
  public static extern IntPtr new_BusHWIdVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHWIdVector__SWIG_1___")]
  public static extern IntPtr new_BusHWIdVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHWIdVector__SWIG_2___")]
  public static extern IntPtr new_BusHWIdVector__SWIG_2(int jarg1);

  /// <summary>
  /// getitemcopy and getitem both return raw pointers for the caller to wrap.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_getitemcopy___")]
  public static extern IntPtr BusHWIdVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_getitem___")]
  public static extern IntPtr BusHWIdVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_setitem___")]
  public static extern void BusHWIdVector_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_AddRange___")]
  public static extern void BusHWIdVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_GetRange___")]
  public static extern IntPtr BusHWIdVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_Insert___")]
  public static extern void BusHWIdVector_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_InsertRange___")]
  public static extern void BusHWIdVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_RemoveAt___")]
  public static extern void BusHWIdVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_RemoveRange___")]
  public static extern void BusHWIdVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_Repeat___")]
  public static extern IntPtr BusHWIdVector_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_Reverse__SWIG_0___")]
  public static extern void BusHWIdVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_Reverse__SWIG_1___")]
  public static extern void BusHWIdVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHWIdVector_SetRange___")]
  public static extern void BusHWIdVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_BusHWIdVector___")]
  public static extern void delete_BusHWIdVector(HandleRef jarg1);

  /// <summary>
  /// DeviceIdVector has the same object-vector shape as BusHWIdVector, with DeviceId elements and
  /// no search operations.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_Clear___")]
  public static extern void DeviceIdVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_Add___")]
  public static extern void DeviceIdVector_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_size___")]
  public static extern uint DeviceIdVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_capacity___")]
  public static extern uint DeviceIdVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_reserve___")]
  public static extern void DeviceIdVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_DeviceIdVector__SWIG_0___")]
  public static extern IntPtr new_DeviceIdVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_DeviceIdVector__SWIG_1___")]
  public static extern IntPtr new_DeviceIdVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_DeviceIdVector__SWIG_2___")]
  public static extern IntPtr new_DeviceIdVector__SWIG_2(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_getitemcopy___")]
  public static extern IntPtr DeviceIdVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_getitem___")]
  public static extern IntPtr DeviceIdVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_setitem___")]
  public static extern void DeviceIdVector_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_AddRange___")]
  public static extern void DeviceIdVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_GetRange___")]
  public static extern IntPtr DeviceIdVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_Insert___")]
  public static extern void DeviceIdVector_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_InsertRange___")]
  public static extern void DeviceIdVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_RemoveAt___")]
  public static extern void DeviceIdVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_RemoveRange___")]
  public static extern void DeviceIdVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_Repeat___")]
  public static extern IntPtr DeviceIdVector_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_Reverse__SWIG_0___")]
  public static extern void DeviceIdVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_Reverse__SWIG_1___")]
  public static extern void DeviceIdVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_DeviceIdVector_SetRange___")]
  public static extern void DeviceIdVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_DeviceIdVector___")]
  public static extern void delete_DeviceIdVector(HandleRef jarg1);

  /// <summary>
  /// ProfinetDeviceVector has the same object-vector shape, with ProfinetDevice elements.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_Clear___")]
  public static extern void ProfinetDeviceVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_Add___")]
  public static extern void ProfinetDeviceVector_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_size___")]
  public static extern uint ProfinetDeviceVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_capacity___")]
  public static extern uint ProfinetDeviceVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_reserve___")]
  public static extern void ProfinetDeviceVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ProfinetDeviceVector__SWIG_0___")]
  public static extern IntPtr new_ProfinetDeviceVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ProfinetDeviceVector__SWIG_1___")]
  public static extern IntPtr new_ProfinetDeviceVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_ProfinetDeviceVector__SWIG_2___")]
  public static extern IntPtr new_ProfinetDeviceVector__SWIG_2(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_getitemcopy___")]
  public static extern IntPtr ProfinetDeviceVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_getitem___")]
  public static extern IntPtr ProfinetDeviceVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_setitem___")]
  public static extern void ProfinetDeviceVector_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_AddRange___")]
  public static extern void ProfinetDeviceVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_GetRange___")]
  public static extern IntPtr ProfinetDeviceVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_Insert___")]
  public static extern void ProfinetDeviceVector_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_InsertRange___")]
  public static extern void ProfinetDeviceVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_RemoveAt___")]
  public static extern void ProfinetDeviceVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_RemoveRange___")]
  public static extern void ProfinetDeviceVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_Repeat___")]
  public static extern IntPtr ProfinetDeviceVector_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_Reverse__SWIG_0___")]
  public static extern void ProfinetDeviceVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_Reverse__SWIG_1___")]
  public static extern void ProfinetDeviceVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ProfinetDeviceVector_SetRange___")]
  public static extern void ProfinetDeviceVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_ProfinetDeviceVector___")]
  public static extern void delete_ProfinetDeviceVector(HandleRef jarg1);

  /// <summary>
  /// OdIndexVector passes OdIndex elements by ref, as their address, into Add, setitem, Insert and
  /// Repeat. getitemcopy returns an OdIndex by value, and getitem returns a raw pointer. The
  /// managed OdIndex layout must match the native one.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_Clear___")]
  public static extern void OdIndexVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_Add___")]
  public static extern void OdIndexVector_Add(HandleRef jarg1, ref OdIndex jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_size___")]
  public static extern uint OdIndexVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_capacity___")]
  public static extern uint OdIndexVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_reserve___")]
  public static extern void OdIndexVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_OdIndexVector__SWIG_0___")]
  public static extern IntPtr new_OdIndexVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_OdIndexVector__SWIG_1___")]
  public static extern IntPtr new_OdIndexVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_OdIndexVector__SWIG_2___")]
  public static extern IntPtr new_OdIndexVector__SWIG_2(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_getitemcopy___")]
  public static extern Nlc.OdIndex OdIndexVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_getitem___")]
  public static extern IntPtr OdIndexVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_setitem___")]
  public static extern void OdIndexVector_setitem(HandleRef jarg1, int jarg2, ref OdIndex jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_AddRange___")]
  public static extern void OdIndexVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_GetRange___")]
  public static extern IntPtr OdIndexVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_Insert___")]
  public static extern void OdIndexVector_Insert(HandleRef jarg1, int jarg2, ref OdIndex jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_InsertRange___")]
  public static extern void OdIndexVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_RemoveAt___")]
  public static extern void OdIndexVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_RemoveRange___")]
  public static extern void OdIndexVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_Repeat___")]
  public static extern IntPtr OdIndexVector_Repeat(ref OdIndex jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_Reverse__SWIG_0___")]
  public static extern void OdIndexVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_Reverse__SWIG_1___")]
  public static extern void OdIndexVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_OdIndexVector_SetRange___")]
  public static extern void OdIndexVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_OdIndexVector___")]
  public static extern void delete_OdIndexVector(HandleRef jarg1);

  /// <summary>
  /// SampleDataVector has the same object-vector shape, with SampleData elements passed as handles.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_Clear___")]
  public static extern void SampleDataVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_Add___")]
  public static extern void SampleDataVector_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_size___")]
  public static extern uint SampleDataVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_capacity___")]
  public static extern uint SampleDataVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_reserve___")]
  public static extern void SampleDataVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampleDataVector__SWIG_0___")]
  public static extern IntPtr new_SampleDataVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampleDataVector__SWIG_1___")]
  public static extern IntPtr new_SampleDataVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampleDataVector__SWIG_2___")]
  public static extern IntPtr new_SampleDataVector__SWIG_2(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_getitemcopy___")]
  public static extern IntPtr SampleDataVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_getitem___")]
  public static extern IntPtr SampleDataVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_setitem___")]
  public static extern void SampleDataVector_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_AddRange___")]
  public static extern void SampleDataVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_GetRange___")]
  public static extern IntPtr SampleDataVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_Insert___")]
  public static extern void SampleDataVector_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_InsertRange___")]
  public static extern void SampleDataVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_RemoveAt___")]
  public static extern void SampleDataVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_RemoveRange___")]
  public static extern void SampleDataVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_Repeat___")]
  public static extern IntPtr SampleDataVector_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_Reverse__SWIG_0___")]
  public static extern void SampleDataVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_Reverse__SWIG_1___")]
  public static extern void SampleDataVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampleDataVector_SetRange___")]
  public static extern void SampleDataVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SampleDataVector___")]
  public static extern void delete_SampleDataVector(HandleRef jarg1);

  /// <summary>
  /// SampledValueVector has the same object-vector shape, with SampledValue elements passed as
  /// handles.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_Clear___")]
  public static extern void SampledValueVector_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_Add___")]
  public static extern void SampledValueVector_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_size___")]
  public static extern uint SampledValueVector_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_capacity___")]
  public static extern uint SampledValueVector_capacity(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_reserve___")]
  public static extern void SampledValueVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampledValueVector__SWIG_0___")]
  public static extern IntPtr new_SampledValueVector__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampledValueVector__SWIG_1___")]
  public static extern IntPtr new_SampledValueVector__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SampledValueVector__SWIG_2___")]
  public static extern IntPtr new_SampledValueVector__SWIG_2(int jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_getitemcopy___")]
  public static extern IntPtr SampledValueVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_getitem___")]
  public static extern IntPtr SampledValueVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_setitem___")]
  public static extern void SampledValueVector_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_AddRange___")]
  public static extern void SampledValueVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_GetRange___")]
  public static extern IntPtr SampledValueVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_Insert___")]
  public static extern void SampledValueVector_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_InsertRange___")]
  public static extern void SampledValueVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_RemoveAt___")]
  public static extern void SampledValueVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_RemoveRange___")]
  public static extern void SampledValueVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_Repeat___")]
  public static extern IntPtr SampledValueVector_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_Reverse__SWIG_0___")]
  public static extern void SampledValueVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_Reverse__SWIG_1___")]
  public static extern void SampledValueVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SampledValueVector_SetRange___")]
  public static extern void SampledValueVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SampledValueVector___")]
  public static extern void delete_SampledValueVector(HandleRef jarg1);

  /// <summary>
  /// StringIntMap is keyed by string with int values, and has one constructor taking no arguments
  /// and another copying a map by handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_StringIntMap__SWIG_0___")]
  public static extern IntPtr new_StringIntMap__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_StringIntMap__SWIG_1___")]
  public static extern IntPtr new_StringIntMap__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_size___")]
  public static extern uint StringIntMap_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_empty___")]
  public static extern bool StringIntMap_empty(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_Clear___")]
  public static extern void StringIntMap_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_getitem___")]
  public static extern int StringIntMap_getitem(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_setitem___")]
  public static extern void StringIntMap_setitem(HandleRef jarg1, string jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_ContainsKey___")]
  public static extern bool StringIntMap_ContainsKey(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_Add___")]
  public static extern void StringIntMap_Add(HandleRef jarg1, string jarg2, int jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_Remove___")]
  public static extern bool StringIntMap_Remove(HandleRef jarg1, string jarg2);

  /// <summary>
  /// Key enumeration takes three steps in order. create_iterator_begin returns an opaque iterator
  /// pointer. get_next_key is then called with the same map and that pointer for each key. Finally,
  /// destroy_iterator is called once with both, including when enumeration stops early.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_create_iterator_begin___")]
  public static extern IntPtr StringIntMap_create_iterator_begin(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_get_next_key___")]
  public static extern string StringIntMap_get_next_key(HandleRef jarg1, IntPtr jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringIntMap_destroy_iterator___")]
  public static extern void StringIntMap_destroy_iterator(HandleRef jarg1, IntPtr jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_StringIntMap___")]
  public static extern void delete_StringIntMap(HandleRef jarg1);

  /// <summary>
  /// StringStringMap has the same operations and iterator protocol as StringIntMap, with string
  /// values.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_StringStringMap__SWIG_0___")]
  public static extern IntPtr new_StringStringMap__SWIG_0();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_StringStringMap__SWIG_1___")]
  public static extern IntPtr new_StringStringMap__SWIG_1(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_size___")]
  public static extern uint StringStringMap_size(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_empty___")]
  public static extern bool StringStringMap_empty(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_Clear___")]
  public static extern void StringStringMap_Clear(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_getitem___")]
  public static extern string StringStringMap_getitem(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_setitem___")]
  public static extern void StringStringMap_setitem(HandleRef jarg1, string jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_ContainsKey___")]
  public static extern bool StringStringMap_ContainsKey(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_Add___")]
  public static extern void StringStringMap_Add(HandleRef jarg1, string jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_Remove___")]
  public static extern bool StringStringMap_Remove(HandleRef jarg1, string jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_create_iterator_begin___")]
  public static extern IntPtr StringStringMap_create_iterator_begin(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_get_next_key___")]
  public static extern string StringStringMap_get_next_key(HandleRef jarg1, IntPtr jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_StringStringMap_destroy_iterator___")]
  public static extern void StringStringMap_destroy_iterator(HandleRef jarg1, IntPtr jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_StringStringMap___")]
  public static extern void delete_StringStringMap(HandleRef jarg1);

  /// <summary>
  /// CanBaudRate: each getter reads one string member from the object in jarg1, so each rate is
  /// handled as text, not as a number.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_1000K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_1000K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_800K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_800K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_500K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_500K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_250K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_250K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_125K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_125K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_100K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_100K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_50K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_50K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_20K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_20K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_10K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_10K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBaudRate_BAUD_RATE_5K_get___")]
  public static extern string CanBaudRate_BAUD_RATE_5K_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_CanBaudRate___")]
  public static extern IntPtr new_CanBaudRate();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_CanBaudRate___")]
  public static extern void delete_CanBaudRate(HandleRef jarg1);

  /// <summary>
  /// IxxatAdapterBusNumber: four string members read from the object in jarg1.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IxxatAdapterBusNumber_BUS_NUMBER_0_DEFAULT_get___")]
  public static extern string IxxatAdapterBusNumber_BUS_NUMBER_0_DEFAULT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IxxatAdapterBusNumber_BUS_NUMBER_1_get___")]
  public static extern string IxxatAdapterBusNumber_BUS_NUMBER_1_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IxxatAdapterBusNumber_BUS_NUMBER_2_get___")]
  public static extern string IxxatAdapterBusNumber_BUS_NUMBER_2_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_IxxatAdapterBusNumber_BUS_NUMBER_3_get___")]
  public static extern string IxxatAdapterBusNumber_BUS_NUMBER_3_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_IxxatAdapterBusNumber___")]
  public static extern IntPtr new_IxxatAdapterBusNumber();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_IxxatAdapterBusNumber___")]
  public static extern void delete_IxxatAdapterBusNumber(HandleRef jarg1);

  /// <summary>
  /// Ixxat exposes an option-name string and a raw pointer to its bus-number holder.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Ixxat_ADAPTER_BUS_NUMBER_OPTIONS_NAME_get___")]
  public static extern string Ixxat_ADAPTER_BUS_NUMBER_OPTIONS_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Ixxat_adapterBusNumber_get___")]
  public static extern IntPtr Ixxat_adapterBusNumber_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_Ixxat___")]
  public static extern IntPtr new_Ixxat();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_Ixxat___")]
  public static extern void delete_Ixxat(HandleRef jarg1);

  /// <summary>
  /// CanBus exposes the baud-rate option name as a string, plus raw pointers to the baud-rate
  /// holder and the Ixxat holder.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBus_BAUD_RATE_OPTIONS_NAME_get___")]
  public static extern string CanBus_BAUD_RATE_OPTIONS_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBus_baudRate_get___")]
  public static extern IntPtr CanBus_baudRate_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_CanBus_ixxat_get___")]
  public static extern IntPtr CanBus_ixxat_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_CanBus___")]
  public static extern IntPtr new_CanBus();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_CanBus___")]
  public static extern void delete_CanBus(HandleRef jarg1);

  /// <summary>
  /// SerialParity: five string members read from the object in jarg1.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialParity_NONE_get___")]
  public static extern string SerialParity_NONE_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialParity_ODD_get___")]
  public static extern string SerialParity_ODD_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialParity_EVEN_get___")]
  public static extern string SerialParity_EVEN_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialParity_MARK_get___")]
  public static extern string SerialParity_MARK_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialParity_SPACE_get___")]
  public static extern string SerialParity_SPACE_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SerialParity___")]
  public static extern IntPtr new_SerialParity();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SerialParity___")]
  public static extern void delete_SerialParity(HandleRef jarg1);

  /// <summary>
  /// SerialBaudRate: ten string members, each rate handled as text.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_7200_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_7200_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_9600_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_9600_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_14400_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_14400_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_19200_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_19200_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_38400_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_38400_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_56000_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_56000_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_57600_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_57600_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_115200_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_115200_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_128000_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_128000_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_SerialBaudRate_BAUD_RATE_256000_get___")]
  public static extern string SerialBaudRate_BAUD_RATE_256000_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_SerialBaudRate___")]
  public static extern IntPtr new_SerialBaudRate();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_SerialBaudRate___")]
  public static extern void delete_SerialBaudRate(HandleRef jarg1);

  /// <summary>
  /// Serial exposes two option-name strings and raw pointers to the baud-rate and parity holders.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Serial_BAUD_RATE_OPTIONS_NAME_get___")]
  public static extern string Serial_BAUD_RATE_OPTIONS_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Serial_baudRate_get___")]
  public static extern IntPtr Serial_baudRate_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Serial_PARITY_OPTIONS_NAME_get___")]
  public static extern string Serial_PARITY_OPTIONS_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_Serial_parity_get___")]
  public static extern IntPtr Serial_parity_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_Serial___")]
  public static extern IntPtr new_Serial();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_Serial___")]
  public static extern void delete_Serial(HandleRef jarg1);

  /// <summary>
  /// RESTfulBus: each option name is a string, and each default is a uint read from the object in
  /// jarg1.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_RESTfulBus_CONNECT_TIMEOUT_OPTION_NAME_get___")]
  public static extern string RESTfulBus_CONNECT_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_RESTfulBus_DEFAULT_CONNECT_TIMEOUT_get___")]
  public static extern uint RESTfulBus_DEFAULT_CONNECT_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_RESTfulBus_REQUEST_TIMEOUT_OPTION_NAME_get___")]
  public static extern string RESTfulBus_REQUEST_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_RESTfulBus_DEFAULT_REQUEST_TIMEOUT_get___")]
  public static extern uint RESTfulBus_DEFAULT_REQUEST_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_RESTfulBus_RESPONSE_TIMEOUT_OPTION_NAME_get___")]
  public static extern string RESTfulBus_RESPONSE_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_RESTfulBus_DEFAULT_RESPONSE_TIMEOUT_get___")]
  public static extern uint RESTfulBus_DEFAULT_RESPONSE_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_RESTfulBus___")]
  public static extern IntPtr new_RESTfulBus();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_RESTfulBus___")]
  public static extern void delete_RESTfulBus(HandleRef jarg1);

  /// <summary>
  /// EtherCATBus: option names are strings. Most defaults are uint, but
  /// DEFAULT_NETWORK_FIRMWARE_STATE and DEFAULT_PDO_IO_ENABLED are strings, so those two fit
  /// addOption's string value without conversion.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_NETWORK_FIRMWARE_STATE_OPTION_NAME_get___")]
  public static extern string EtherCATBus_NETWORK_FIRMWARE_STATE_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_NETWORK_FIRMWARE_STATE_get___")]
  public static extern string EtherCATBus_DEFAULT_NETWORK_FIRMWARE_STATE_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_EXCLUSIVE_LOCK_TIMEOUT_OPTION_NAME_get___")]
  public static extern string EtherCATBus_EXCLUSIVE_LOCK_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_EXCLUSIVE_LOCK_TIMEOUT_get___")]
  public static extern uint EtherCATBus_DEFAULT_EXCLUSIVE_LOCK_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_SHARED_LOCK_TIMEOUT_OPTION_NAME_get___")]
  public static extern string EtherCATBus_SHARED_LOCK_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_SHARED_LOCK_TIMEOUT_get___")]
  public static extern uint EtherCATBus_DEFAULT_SHARED_LOCK_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_READ_TIMEOUT_OPTION_NAME_get___")]
  public static extern string EtherCATBus_READ_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_READ_TIMEOUT_get___")]
  public static extern uint EtherCATBus_DEFAULT_READ_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_WRITE_TIMEOUT_OPTION_NAME_get___")]
  public static extern string EtherCATBus_WRITE_TIMEOUT_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_WRITE_TIMEOUT_get___")]
  public static extern uint EtherCATBus_DEFAULT_WRITE_TIMEOUT_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_READ_WRITE_ATTEMPTS_OPTION_NAME_get___")]
  public static extern string EtherCATBus_READ_WRITE_ATTEMPTS_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_READ_WRITE_ATTEMPTS_get___")]
  public static extern uint EtherCATBus_DEFAULT_READ_WRITE_ATTEMPTS_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_CHANGE_NETWORK_STATE_ATTEMPTS_OPTION_NAME_get___")]
  public static extern string EtherCATBus_CHANGE_NETWORK_STATE_ATTEMPTS_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_CHANGE_NETWORK_STATE_ATTEMPTS_get___")]
  public static extern uint EtherCATBus_DEFAULT_CHANGE_NETWORK_STATE_ATTEMPTS_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_PDO_IO_ENABLED_OPTION_NAME_get___")]
  public static extern string EtherCATBus_PDO_IO_ENABLED_OPTION_NAME_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_EtherCATBus_DEFAULT_PDO_IO_ENABLED_get___")]
  public static extern string EtherCATBus_DEFAULT_PDO_IO_ENABLED_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_EtherCATBus___")]
  public static extern IntPtr new_EtherCATBus();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_EtherCATBus___")]
  public static extern void delete_EtherCATBus(HandleRef jarg1);

  /// <summary>
  /// BusHwOptionsDefault exposes four option groups as raw pointers, and busHwOptionsDefaults_get
  /// reads an instance without any argument.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHwOptionsDefault_canBus_get___")]
  public static extern IntPtr BusHwOptionsDefault_canBus_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHwOptionsDefault_serial_get___")]
  public static extern IntPtr BusHwOptionsDefault_serial_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHwOptionsDefault_restfulBus_get___")]
  public static extern IntPtr BusHwOptionsDefault_restfulBus_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_BusHwOptionsDefault_ethercatBus_get___")]
  public static extern IntPtr BusHwOptionsDefault_ethercatBus_get(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_new_BusHwOptionsDefault___")]
  public static extern IntPtr new_BusHwOptionsDefault();

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_BusHwOptionsDefault___")]
  public static extern void delete_BusHwOptionsDefault(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_busHwOptionsDefaults_get___")]
  public static extern IntPtr busHwOptionsDefaults_get();

  /// <summary>
  /// NanoLibAccessor: jarg1 is the accessor itself. Most operations return a raw pointer to a
  /// result object, whose error state is read through Result_hasError after an upcast.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_NanoLibAccessor___")]
  public static extern void delete_NanoLibAccessor(HandleRef jarg1);

  /// <summary>
  /// Takes an int enumeration value and returns nothing, so no result object is produced for this
  /// call.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_setLoggingLevel___")]
  public static extern void NanoLibAccessor_setLoggingLevel(HandleRef jarg1, int jarg2);

  /// <summary>
  /// listAvailableBusHardware takes only the accessor. openBusHardwareWithProtocol takes two
  /// handles, closeBusHardware one, and setBusState one handle and a string.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_listAvailableBusHardware___")]
  public static extern IntPtr NanoLibAccessor_listAvailableBusHardware(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_openBusHardwareWithProtocol___")]
  public static extern IntPtr NanoLibAccessor_openBusHardwareWithProtocol(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_closeBusHardware___")]
  public static extern IntPtr NanoLibAccessor_closeBusHardware(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_setBusState___")]
  public static extern IntPtr NanoLibAccessor_setBusState(HandleRef jarg1, HandleRef jarg2, string jarg3);

  /// <summary>
  /// addDevice takes a DeviceId handle. removeDevice and the later per-device calls take the
  /// DeviceHandle struct by value instead.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_addDevice___")]
  public static extern IntPtr NanoLibAccessor_addDevice(HandleRef jarg1, HandleRef jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_removeDevice___")]
  public static extern IntPtr NanoLibAccessor_removeDevice(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceId___")]
  public static extern IntPtr NanoLibAccessor_getDeviceId(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceIds___")]
  public static extern IntPtr NanoLibAccessor_getDeviceIds(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_connectDevice___")]
  public static extern IntPtr NanoLibAccessor_connectDevice(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_disconnectDevice___")]
  public static extern IntPtr NanoLibAccessor_disconnectDevice(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_rebootDevice___")]
  public static extern IntPtr NanoLibAccessor_rebootDevice(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  /// <summary>
  /// Device information getters all take a DeviceHandle by value and return a raw result pointer,
  /// whatever type the carried value has.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceVendorId___")]
  public static extern IntPtr NanoLibAccessor_getDeviceVendorId(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceProductCode___")]
  public static extern IntPtr NanoLibAccessor_getDeviceProductCode(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceName___")]
  public static extern IntPtr NanoLibAccessor_getDeviceName(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceHardwareVersion___")]
  public static extern IntPtr NanoLibAccessor_getDeviceHardwareVersion(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceFirmwareBuildId___")]
  public static extern IntPtr NanoLibAccessor_getDeviceFirmwareBuildId(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceBootloaderBuildId___")]
  public static extern IntPtr NanoLibAccessor_getDeviceBootloaderBuildId(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceSerialNumber___")]
  public static extern IntPtr NanoLibAccessor_getDeviceSerialNumber(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceUid___")]
  public static extern IntPtr NanoLibAccessor_getDeviceUid(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceBootloaderVersion___")]
  public static extern IntPtr NanoLibAccessor_getDeviceBootloaderVersion(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceHardwareGroup___")]
  public static extern IntPtr NanoLibAccessor_getDeviceHardwareGroup(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  /// <summary>
  /// getConnectionState and checkConnectionState take the same arguments. setDeviceState passes the
  /// new state as a string.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getConnectionState___")]
  public static extern IntPtr NanoLibAccessor_getConnectionState(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_checkConnectionState___")]
  public static extern IntPtr NanoLibAccessor_checkConnectionState(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getDeviceState___")]
  public static extern IntPtr NanoLibAccessor_getDeviceState(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_setDeviceState___")]
  public static extern IntPtr NanoLibAccessor_setDeviceState(HandleRef jarg1, Nlc.DeviceHandle jarg2, string jarg3);

  /// <summary>
  /// scanDevices takes two handles after the accessor and returns a raw result pointer.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_scanDevices___")]
  public static extern IntPtr NanoLibAccessor_scanDevices(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getProtocolSpecificAccessor___")]
  public static extern IntPtr NanoLibAccessor_getProtocolSpecificAccessor(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Returns a bool directly with BOOL marshaling, not a result object.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_isBusHardwareOpen___")]
  public static extern bool NanoLibAccessor_isBusHardwareOpen(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// The three reads take the device and an OdIndex, both by value.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_readNumber___")]
  public static extern IntPtr NanoLibAccessor_readNumber(HandleRef jarg1, Nlc.DeviceHandle jarg2, Nlc.OdIndex jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_readString___")]
  public static extern IntPtr NanoLibAccessor_readString(HandleRef jarg1, Nlc.DeviceHandle jarg2, Nlc.OdIndex jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_readBytes___")]
  public static extern IntPtr NanoLibAccessor_readBytes(HandleRef jarg1, Nlc.DeviceHandle jarg2, Nlc.OdIndex jarg3);

  /// <summary>
  /// writeNumber puts the long value before the OdIndex and a uint last, while writeBytes puts the
  /// byte vector handle before the OdIndex. The compiler rejects a swapped long and OdIndex, but it
  /// has no way to check what the trailing uint means.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_writeNumber___")]
  public static extern IntPtr NanoLibAccessor_writeNumber(HandleRef jarg1, Nlc.DeviceHandle jarg2, long jarg3, Nlc.OdIndex jarg4, uint jarg5);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_writeBytes___")]
  public static extern IntPtr NanoLibAccessor_writeBytes(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, Nlc.OdIndex jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_readNumberArray___")]
  public static extern IntPtr NanoLibAccessor_readNumberArray(HandleRef jarg1, Nlc.DeviceHandle jarg2, ushort jarg3);

  /// <summary>
  /// The FromFile variants take a path string and the others a data handle. Each variant takes one
  /// more handle last.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadFirmwareFromFile___")]
  public static extern IntPtr NanoLibAccessor_uploadFirmwareFromFile(HandleRef jarg1, Nlc.DeviceHandle jarg2, string jarg3, HandleRef jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadFirmware___")]
  public static extern IntPtr NanoLibAccessor_uploadFirmware(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, HandleRef jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadBootloaderFromFile___")]
  public static extern IntPtr NanoLibAccessor_uploadBootloaderFromFile(HandleRef jarg1, Nlc.DeviceHandle jarg2, string jarg3, HandleRef jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadBootloader___")]
  public static extern IntPtr NanoLibAccessor_uploadBootloader(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, HandleRef jarg4);

  /// <summary>
  /// The bootloader-and-firmware variants take two paths or two data handles, followed by the final
  /// handle.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadBootloaderFirmwareFromFile___")]
  public static extern IntPtr NanoLibAccessor_uploadBootloaderFirmwareFromFile(HandleRef jarg1, Nlc.DeviceHandle jarg2, string jarg3, string jarg4, HandleRef jarg5);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadBootloaderFirmware___")]
  public static extern IntPtr NanoLibAccessor_uploadBootloaderFirmware(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, HandleRef jarg4, HandleRef jarg5);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadNanoJFromFile___")]
  public static extern IntPtr NanoLibAccessor_uploadNanoJFromFile(HandleRef jarg1, Nlc.DeviceHandle jarg2, string jarg3, HandleRef jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_uploadNanoJ___")]
  public static extern IntPtr NanoLibAccessor_uploadNanoJ(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, HandleRef jarg4);

  /// <summary>
  /// getObjectDictionaryLibrary returns a raw pointer. assignObjectDictionary takes a handle,
  /// autoAssignObjectDictionary a string, and getAssignedObjectDictionary only the device.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getObjectDictionaryLibrary___")]
  public static extern IntPtr NanoLibAccessor_getObjectDictionaryLibrary(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_assignObjectDictionary___")]
  public static extern IntPtr NanoLibAccessor_assignObjectDictionary(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_autoAssignObjectDictionary___")]
  public static extern IntPtr NanoLibAccessor_autoAssignObjectDictionary(HandleRef jarg1, Nlc.DeviceHandle jarg2, string jarg3);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getAssignedObjectDictionary___")]
  public static extern IntPtr NanoLibAccessor_getAssignedObjectDictionary(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  /// <summary>
  /// Both return raw pointers to service objects used through the ProfinetDCP and SamplerInterface
  /// calls above.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getProfinetDCP___")]
  public static extern IntPtr NanoLibAccessor_getProfinetDCP(HandleRef jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessor_getSamplerInterface___")]
  public static extern IntPtr NanoLibAccessor_getSamplerInterface(HandleRef jarg1);

  /// <summary>
  /// NanoLibAccessorEx: activateBootloader takes only the device. sendBootloaderCmd takes a handle
  /// and a uint. sendBootloaderCmdWithoutResponse adds a bool marshaled as a 4-byte BOOL.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessorEx_activateBootloader___")]
  public static extern IntPtr NanoLibAccessorEx_activateBootloader(HandleRef jarg1, Nlc.DeviceHandle jarg2);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessorEx_sendBootloaderCmdWithoutResponse___")]
  public static extern IntPtr NanoLibAccessorEx_sendBootloaderCmdWithoutResponse(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, uint jarg4, bool jarg5);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessorEx_sendBootloaderCmd___")]
  public static extern IntPtr NanoLibAccessorEx_sendBootloaderCmd(HandleRef jarg1, Nlc.DeviceHandle jarg2, HandleRef jarg3, uint jarg4);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_delete_NanoLibAccessorEx___")]
  public static extern void delete_NanoLibAccessorEx(HandleRef jarg1);

  /// <summary>
  /// Takes no arguments and returns the accessor as a raw pointer, the starting point for every
  /// NanoLibAccessor call above.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_getNanoLibAccessor___")]
  public static extern IntPtr getNanoLibAccessor();

  /// <summary>
  /// The SWIGUpcast functions convert a pointer to a derived Result type into a pointer usable as a
  /// Result, so the base accessors can be called on it. They take and return raw IntPtr rather than
  /// HandleRef, so nothing keeps a managed owner alive during the call; the object must stay valid
  /// throughout.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultVoid_SWIGUpcast___")]
  public static extern IntPtr ResultVoid_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultInt_SWIGUpcast___")]
  public static extern IntPtr ResultInt_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultString_SWIGUpcast___")]
  public static extern IntPtr ResultString_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultArrayInt_SWIGUpcast___")]
  public static extern IntPtr ResultArrayInt_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultArrayByte_SWIGUpcast___")]
  public static extern IntPtr ResultArrayByte_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultBusHwIds_SWIGUpcast___")]
  public static extern IntPtr ResultBusHwIds_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultDeviceId_SWIGUpcast___")]
  public static extern IntPtr ResultDeviceId_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultDeviceIds_SWIGUpcast___")]
  public static extern IntPtr ResultDeviceIds_SWIGUpcast(IntPtr jarg1);

  /// <summary>
  /// Upcasts for the device-handle, connection-state and object-dictionary results follow the same
  /// rule: pass the derived pointer, and use the returned one with the Result accessors.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultDeviceHandle_SWIGUpcast___")]
  public static extern IntPtr ResultDeviceHandle_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultConnectionState_SWIGUpcast___")]
  public static extern IntPtr ResultConnectionState_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultObjectEntry_SWIGUpcast___")]
  public static extern IntPtr ResultObjectEntry_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultObjectSubEntry_SWIGUpcast___")]
  public static extern IntPtr ResultObjectSubEntry_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultObjectDictionary_SWIGUpcast___")]
  public static extern IntPtr ResultObjectDictionary_SWIGUpcast(IntPtr jarg1);

  /// <summary>
  /// The sampler-related result types upcast the same way, even though their constructors are
  /// numbered differently.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultProfinetDevices_SWIGUpcast___")]
  public static extern IntPtr ResultProfinetDevices_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultSamplerState_SWIGUpcast___")]
  public static extern IntPtr ResultSamplerState_SWIGUpcast(IntPtr jarg1);

  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_ResultSampleDataArray_SWIGUpcast___")]
  public static extern IntPtr ResultSampleDataArray_SWIGUpcast(IntPtr jarg1);

  /// <summary>
  /// Converts a NanoLibAccessorEx pointer to a pointer usable with the NanoLibAccessor calls. The
  /// returned pointer is valid only for as long as the object it came from.
  /// </summary>
  [DllImport("nanolib_csharp", EntryPoint="CSharp__Nlc_NanoLibAccessorEx_SWIGUpcast___")]
  public static extern IntPtr NanoLibAccessorEx_SWIGUpcast(IntPtr jarg1);
}

}
