using System.Resources;

namespace Pensionsplanung.BusinessLayer
{
    /// <summary>
    /// Texte nach Sprache: ResSentences.resx (Deutsch), ResSentences.fr.resx (Französisch)
    /// </summary>
    internal class ResSentences
    {
        // Name, unter dem das SDK ResSentences.resx einbettet (Stammnamespace + Ordner + Datei)
        private static readonly ResourceManager _resourceManager = new ResourceManager("Pensionsplanung.src.ResSentences", typeof(ResSentences).Assembly);

        internal static string MainModel_NewVersion
        {
            get { return _resourceManager.GetString("MainModel_NewVersion"); }
        }

        internal static string MainModel_NewVersionTitle
        {
            get { return _resourceManager.GetString("MainModel_NewVersionTitle"); }
        }
    }
}
