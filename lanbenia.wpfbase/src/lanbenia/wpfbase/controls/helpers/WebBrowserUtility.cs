/*
 * Gives a WPF WebBrowser an attached string property, BindableSource, so its page can be driven by
 * data binding. Each change of the property first stops whatever the browser is loading, through
 * the native browser object reached over COM. It then navigates to the new address. For a
 * non-empty address, it adds a one-shot LoadCompleted check that redirects when the document's
 * location differs from the loaded Uri.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace lanbenia.wpfbase.controls.helpers
{
    /// <summary>
    /// Class to handle the WebBrowser
    /// </summary>
    public class WebBrowserUtility
    {
        public static System.Windows.Controls.WebBrowser TheWebBrowser = null;

        // Using a DependencyProperty as the backing store for BindableSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IWebServiceProvider
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            Object QueryService(ref Guid guidService, ref Guid riid);
        }

        /// <summary>
        /// Runs for every value change. A non-WebBrowser target is ignored.
        /// </summary>
        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpce)
        {
            WebBrowser browser = o as WebBrowser;
            if (browser != null)
            {
                // Document is a COM object. Its service interface is how the native browser
                // instance behind the WPF control is reached.
                IWebServiceProvider serviceProvider = (IWebServiceProvider)browser.Document;
                if (serviceProvider != null)
                {
                    try
                    {
                        Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                        Guid IID_IWebBrowserApp = typeof(SHDocVw.WebBrowser).GUID;
                        // Asks the document's service provider for the SID_SWebBrowserApp service,
                        // so that Stop can cancel the pending navigation before a new one starts.
                        SHDocVw.WebBrowser webBrowser = (SHDocVw.WebBrowser)serviceProvider.QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowserApp);
                        if (webBrowser != null)
                        {
                            webBrowser.Stop();
                        }
                    }
                    catch
                    {
                        //guard against security errors in case users do stuff from js
                    }
                }


                string uriString = dpce.NewValue as string;
                // A null or empty value gives a null Uri and no completion check. Text that is not
                // a valid absolute URI makes the Uri constructor throw here, after the stop.
                Uri uri = String.IsNullOrEmpty(uriString) ? null : new Uri(uriString);

                // Declared before the lambda is assigned, so that the lambda can refer to itself
                // and unsubscribe.
                LoadCompletedEventHandler completed = null;
                if (uri != null)
                {
                    completed = (sender, e) =>
                    {
                        WebBrowser webBrowser = sender as WebBrowser;
                        // Removing the handler on its first call ties the check to this one
                        // navigation, so later loads are not checked against a stale address.
                        webBrowser.LoadCompleted -= completed;
                        try
                        {
                            dynamic document = webBrowser.Document;
                            if (document != null)
                            {
                                bool isExpectedPage = false;
                                dynamic location = document.location;
                                // COM members read through dynamic can come back as DBNull instead
                                // of null.
                                if (location != null && !(location is DBNull))
                                {
                                    string href = location.href as string;
                                    if (href != null)
                                    {
                                        string expected = e.Uri.AbsoluteUri;
                                        isExpectedPage = href.Equals(expected);
                                    }
                                }
                                if (!isExpectedPage)
                                {
                                    webBrowser.Navigate(GetPageDoesNotExistUri());
                                }
                            }
                        }
                        catch
                        {
                            //ignore as could be scripting errors
                        }
                    };
                    // Subscribed before Navigate, so the first LoadCompleted of this navigation is
                    // seen.
                    browser.LoadCompleted += completed;
                }

                browser.Navigate(uri);
            }
        }

        private static Uri GetPageDoesNotExistUri()
        {
            return null;
        }
    }
}
