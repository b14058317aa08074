// Stand-in for the view session library (Awesome.Iiko.ViewSession), which can't be had here: the session
// belongs to the terminal's screens, so opening and shutting it does nothing.
namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize() { }
        public static void Shutdown() { }
    }
}
