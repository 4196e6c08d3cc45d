// PLACEHOLDER (to be replaced by its owner)
namespace Pensionsplanung.BusinessLayer
{
    public class KnownFolders
    {
        public static string GetPath(KnownFolder knownFolder) { return ""; }
    }
}
