// Stand-in for the Sharp7zip library (not available). ePOP3's Basket only checks that
// Sharp7zip.dll stands beside it and hashes it into its signature; nothing calls into it, so the
// assembly holds nothing else.
namespace Sharp7zip
{
    internal static class StandIn
    {
    }
}
