// Stand-in for the view session library (Awesome.Iiko.ViewSession), which can't be had here: a plain stand-in,
// opening and shutting the session does nothing.
namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize() { }
        public static void Shutdown() { }
    }
}
