// Stand-in for the SHDocVw ("Microsoft Internet Controls") COM interop assembly, which cannot be had
// as a package. It declares only what lanbenia.wpfbase's WebBrowserUtility calls: the browser
// object's Stop method, reached late-bound through IDispatch on the object the WPF WebBrowser hosts.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>
    /// The hosted browser object (IWebBrowser2); Stop halts any navigation or download still running.
    /// </summary>
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WebBrowser
    {
        [DispId(106)]
        void Stop();
    }
}
