// PLACEHOLDER (to be replaced by its owner)
namespace Pensionsplanung.DataLayer
{
    public class CreateTables
    {
        public static void CreateInstanceAndTables() { }
    }
}
