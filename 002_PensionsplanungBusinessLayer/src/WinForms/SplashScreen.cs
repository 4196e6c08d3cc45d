// PLACEHOLDER (to be replaced by its owner)
namespace Pensionsplanung.WinForms
{
    public class SplashScreen
    {
        public static void ShowSplashScreen() { }
        public static void CloseForm() { }
    }
}
