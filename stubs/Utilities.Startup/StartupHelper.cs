// Plain stand-in for the maker's start-up helper (not available): the program and its data set
// call Initialize before they work; there is nothing to prepare here.
namespace Utilities.Startup
{
    public static class StartupHelper
    {
        public static void Initialize()
        {
        }
    }
}
