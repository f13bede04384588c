// Stand-in for UnityEngine.Application: quitting and opening URLs are reported through Engine.
namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static void Quit() { Engine.quitRequested = true; }
        public static void OpenURL(string url) { Engine.OpenURL(url); }
    }
}
