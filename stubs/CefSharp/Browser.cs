// Stand-in for CefSharp: the browser, frame and script types that BrasazoApp calls. There is no
// page engine, so script evaluation answers Success = false with a message saying so.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
        string Address { get; }
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        void Back();
        void Forward();
        void Reload(bool ignoreCache = false);
        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        IFrame FocusedFrame { get; }
    }

    public interface IFrame
    {
        bool IsMain { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null);
        void Copy();
        void Paste();
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public interface IJavascriptCallback : IDisposable
    {
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; }
    }

    /// <summary>Keeps the objects registered for page scripts, by name.</summary>
    public class JavascriptObjectRepository
    {
        public System.Collections.Generic.Dictionary<string, object> Objects { get; } = new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>
        /// Overwrites a name already stored and ignores isAsync and options; CefSharp throws when
        /// the name is already bound.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            Objects[name] = objectToBind;
        }
    }

    /// <summary>The one frame of a browser without a page engine.</summary>
    internal class EmptyFrame : IFrame, IBrowser
    {
        public bool IsMain => true;
        public IFrame MainFrame => this;
        public IFrame FocusedFrame => this;

        public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null)
        {
            // Never succeeds; CefSharp runs the script in the frame and returns its value as
            // Result.
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No page engine is present (CefSharp stand-in)." });
        }

        /// <summary>
        /// Copy and Paste do nothing here, unlike CefSharp's clipboard actions.
        /// </summary>
        public void Copy()
        {
        }

        public void Paste()
        {
        }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public IFrame Frame { get; set; }
        public string Url { get; set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IFrame Frame { get; set; }
        public string Url { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
    }

    public class LoadErrorEventArgs : EventArgs
    {
    }
}
