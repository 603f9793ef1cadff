// Stand-in for the program's hidden string tables (their text is not decoded here): each call
// returns a placeholder naming the table and the id, so a step that needs the real text fails
// there.
namespace ResourceStrings
{
    public static class StringTable
    {
        public static string nXAgGhLoS(int id)
        {
            return "StringTable#" + id;
        }
    }
}

namespace MessageCatalog
{
    public static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return "ResourceStrings#" + id;
        }

        public static string HyPgfLMnu(int id)
        {
            return "ResourceStrings#" + id;
        }
    }
}

namespace Quatevia.ePOP3.Tools
{
    public static class StringTable
    {
        public static string Get(int id)
        {
            return "StringTable#" + id;
        }
    }
}

namespace Quatevia.ePOP3.Langue.Collections
{
    public static class IPMessage
    {
        public static string I(int id)
        {
            return "IPMessage#" + id;
        }
    }
}
