using Pensionsplanung.BusinessLayer;

namespace Pensionsplanung.Tests
{
    // Geladene Modelle auf der Datenbank-Instanz dieses Testlaufs (tests/run.sh gibt jedem Lauf eine frische)
    internal static class TestDb
    {
        // Ein neues Modell, das alles Gespeicherte frisch lädt (wie ein Programmstart)
        public static MainModel NeuesModell()
        {
            MainModel model = new MainModel();
            model.LoadData();
            return model;
        }

        // Ein eigener Berater mit einem eigenen Kunden, beide gespeichert und im Modell
        public static Kunde NeuerKunde(MainModel model)
        {
            Berater berater = new Berater { Name = "Test", Vorname = "Berater" };
            model.AddBerater(berater);
            Kunde kunde = new Kunde(berater.BeraterId) { Name = "Test", Vorname = "Kunde" };
            model.AddKunde(kunde);
            berater.Kunden.Add(kunde);
            return kunde;
        }
    }
}
