using System;

namespace Pensionsplanung.BusinessLayer {
  public class CApplication {
    /// <summary>
    /// Windows Forms dialogs used by the application require a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) {
      Log.LogInfo("Start Application");

      MainModel mainModel = new MainModel();
      try {
        // Any exception escaping Run is logged and the process then ends normally.
        mainModel.Run();
      } catch (Exception e) {
        Log.LogError(e);
      }
    }
  }
}
