// PLACEHOLDER (to be replaced by its owner)
namespace Pensionsplanung.BusinessLayer
{
    internal class ResSentences
    {
        internal static string MainModel_NewVersion { get { return ""; } }
        internal static string MainModel_NewVersionTitle { get { return ""; } }
    }
}
