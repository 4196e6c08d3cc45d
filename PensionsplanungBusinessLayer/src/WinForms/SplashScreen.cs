/*
 * Shows a borderless start window on a separate STA background thread with its own message loop,
 * so the calling thread can keep loading; the one static instance links ShowSplashScreen with the
 * later CloseForm, which must come after it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Pensionsplanung.WinForms
{
    /// <summary>
    /// Startbild, solange die Daten geladen werden; läuft in einem eigenen Thread
    /// </summary>
    public class SplashScreen : Form
    {
        private static SplashScreen _splashScreen;

        private SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 160);
            BackColor = Color.White;
            Controls.Add(new Label { Text = "Pensionsplanung", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 18) });
        }

        public static void ShowSplashScreen()
        {
            _splashScreen = new SplashScreen();
            Thread thread = new Thread(() => Application.Run(_splashScreen));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public static void CloseForm()
        {
            // Close goes through Invoke to the splash thread that owns the form; closing it ends
            // Application.Run there, and with it the thread.
            _splashScreen.Invoke(new Action(_splashScreen.Close));
        }
    }
}
