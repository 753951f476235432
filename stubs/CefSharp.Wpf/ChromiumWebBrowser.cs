// Stand-in for CefSharp's WPF browser: a plain control that holds the address and reports each
// address change as a finished load. No browser engine is built in, so script evaluation answers
// unsuccessfully. Only the members the suite calls; written from their callers.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public object Result { get; set; }
    }

    public static class Cef
    {
        public static void Shutdown()
        {
        }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null, (d, e) =>
            {
                var browser = (ChromiumWebBrowser)d;
                browser.Content = e.NewValue;
                browser.FrameLoadEnd?.Invoke(browser, new FrameLoadEndEventArgs());
            }));

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false });
        }
    }
}
