// Stand-in for CefSharp: global start-up and its settings. No Chromium process is started.
namespace CefSharp
{
    public class CefSettings
    {
    }

    public static class Cef
    {
        public static CefSettings Settings { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            Settings = settings;
            return true;
        }
    }
}
