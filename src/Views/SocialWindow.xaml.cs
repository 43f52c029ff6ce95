/*
 * Shows a network's share page for a link in an embedded web browser, choosing the page and the
 * window title from the ShareVia value and escaping the link into the query string. While
 * navigating, it stops at set addresses, which are a path containing close for FACEBOOK and the
 * root path for GOOGLE_PLUS, and closes the window. After each navigation it sets the browser's
 * Silent property through COM.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FileDirect.Views {
    public partial class SocialWindow : Window {
        public SocialWindow(FileDirect.ViewModels.SupportClasses.ShareVia shareVia, string sharedLink) {
            InitializeComponent();
            SharedLink = sharedLink;
            ShareVia = shareVia;
            // Any other ShareVia value leaves the title unchanged and navigates nowhere.
            if (ShareVia == FileDirect.ViewModels.SupportClasses.ShareVia.FACEBOOK) {
                Title = "Facebook";
                WebBrowser.Navigate(
                    new Uri($"http://www.facebook.com/sharer.php?u={Uri.EscapeDataString(SharedLink)}",
                            UriKind.Absolute));
            }
            else if (shareVia == FileDirect.ViewModels.SupportClasses.ShareVia.TWITTER) {
                Title = "Twitter";
                WebBrowser.Navigate(
                    new Uri($"https://twitter.com/intent/tweet?url={Uri.EscapeDataString(SharedLink)}",
                            UriKind.Absolute));
            }
            else if (shareVia == FileDirect.ViewModels.SupportClasses.ShareVia.GOOGLE_PLUS) {
                Title = "Google Plus";
                WebBrowser.Navigate(
                    new Uri($"https://plus.google.com/share?url={Uri.EscapeDataString(SharedLink)}",
                            UriKind.Absolute));
            }
            else if (shareVia == FileDirect.ViewModels.SupportClasses.ShareVia.LINKEDIN) {
                Title = "LinkedIn";
                WebBrowser.Navigate(
                    new Uri($"https://www.linkedin.com/shareArticle?mini=true&url={Uri.EscapeDataString(SharedLink)}",
                            UriKind.Absolute));
            }
        }

        public FileDirect.ViewModels.SupportClasses.ShareVia ShareVia { get; set; }
        public string SharedLink { get; set; }

        /// <summary>
        /// Only the FACEBOOK and GOOGLE_PLUS shares close themselves; the TWITTER and LINKEDIN
        /// windows stay open until closed directly.
        /// </summary>
        private void WebBrowser_OnNavigating(object sender, NavigatingCancelEventArgs e) {
            if (ShareVia == FileDirect.ViewModels.SupportClasses.ShareVia.FACEBOOK) {
                if (e.Uri.AbsolutePath.Contains("close")) {
                    // Any path containing close matches, for example /x/close. Cancelling first
                    // keeps that page from loading while the window closes.
                    e.Cancel = true;
                    Close();
                }
            }
            else if (ShareVia == FileDirect.ViewModels.SupportClasses.ShareVia.GOOGLE_PLUS) {
                if (e.Uri.AbsolutePath == "/") {
                    e.Cancel = true;
                    Close();
                }
            }
        }

        private void WebBrowser_OnNavigated(object sender, NavigationEventArgs e) {
            // Runs after every navigation, when Document refers to the loaded page. Before that,
            // Document is null and SetSilent changes nothing.
            SetSilent(WebBrowser, true);
        }

        public static void SetSilent(WebBrowser browser, bool silent) {
            if (browser == null)
                throw new ArgumentNullException("browser");

            // get an IWebBrowser2 from the document
            var sp = browser.Document as IOleServiceProvider;
            if (sp != null) {
                var IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                var IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                // The returned HRESULT is ignored, so only a non-null result decides whether
                // Silent is set.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);

                if (webBrowser != null) {
                    // Silent is set through a late-bound IDispatch property put.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] {silent});
                }
            }
        }

        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing on failure, and the out object is
        /// marshalled as IDispatch for the late-bound call above.
        /// </summary>
        [ComImport]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }
    }
}
