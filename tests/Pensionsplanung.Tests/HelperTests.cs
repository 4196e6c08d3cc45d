/*
 * Exercises the start-up helpers and several standalone helpers against real machine state: the
 * program's HKLM registry key, the local log file, the user settings, a DES-encrypted file and a
 * drawn bitmap. The tests that touch the key go through a disposable guard. It snapshots the key's
 * values, sets up the wanted state and puts the old values back on Dispose, so each of those tests
 * starts from a known key. StartHelperTests shares the "Registry" xUnit collection with the serial
 * dialog tests, so they never run in parallel on the same key. The mail test runs a tiny SMTP
 * responder on loopback and compares what arrives with the system-info text.
 */
using Microsoft.Win32;
using Pensionsplanung.BusinessLayer;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Forms = System.Windows.Forms;

namespace Pensionsplanung.Tests
{
    /// <summary>
    /// Keys, WriteToRegistry, SystemInfoGetter and MailSender: the serial check and the system-info mail of the start.
    /// </summary>
    [Collection("Registry")]
    public class StartHelperTests
    {
        /// <summary>Makes HKLM\SOFTWARE\RensaRo present (with an optional serial) or absent, and restores what was there.</summary>
        private sealed class RensaRoKey : IDisposable
        {
            private const string Pfad = @"SOFTWARE\RensaRo";
            /// <summary>
            /// Holds the value names and data found before the test, or null when the key did not
            /// exist; that null decides in Dispose whether the key is recreated at all.
            /// </summary>
            private readonly Dictionary<string, object> _vorher;

            public RensaRoKey(bool installiert, string serial = null)
            {
                // OpenSubKey returns null for a missing key, so the ?. leaves _vorher null. An
                // existing key with no values gives an empty dictionary and is still recreated on
                // Dispose.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Pfad))
                    _vorher = key?.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
                // With false, DeleteSubKeyTree does not throw when the key is absent; deleting
                // first keeps any serial already on the machine out of the test.
                Registry.LocalMachine.DeleteSubKeyTree(Pfad, false);
                // With installiert false the key stays absent, which WriteToRegistry treats as a
                // missing installation; with true and no serial the key exists without a Serial
                // value.
                if (installiert)
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Pfad))
                        if (serial != null)
                            key.SetValue("Serial", serial);
            }

            public void Dispose()
            {
                // The key is deleted before restoring, so values the test wrote, such as a cleared
                // Serial or MailSend, do not survive next to the restored ones.
                Registry.LocalMachine.DeleteSubKeyTree(Pfad, false);
                // Only value names and data come back; a key that did not exist before the test is
                // left absent.
                if (_vorher != null)
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Pfad))
                        foreach (KeyValuePair<string, object> wert in _vorher)
                            key.SetValue(wert.Key, wert.Value);
            }
        }

        [Fact]
        public void VollversionsSchluessel_GeltenJederzeit()
        {
            // ValidKey compares against the given date; a full-version key is accepted even for a
            // date far ahead, while the demo key on the last line is not a full version.
            Assert.True(Keys.ValidKey("LICENSE-KEY-PLACEHOLDER-1", new DateTime(2030, 1, 1)));
            Assert.True(Keys.FullVersion("LICENSE-KEY-PLACEHOLDER-2"));
            Assert.True(Keys.FullVersion("LICENSE-KEY-2016-PLACEHOLDER-1"));
            Assert.False(Keys.FullVersion("LICENSE-KEY-DEMO-201605-PLACEHOLDER-1"));
        }

        [Fact]
        public void AndereWerte_SindKeineSchluessel()
        {
            // exakter Vergleich; die Liste keysDemo2016022 prüft ValidKey nicht
            foreach (string wert in new[] { null, "", "license-key-placeholder-1", "LICENSE-KEY-DEMO-2016022-PLACEHOLDER-1" })
            {
                // Null and the empty string give false rather than an exception, and the
                // comparison is case-sensitive, since the lower-case copy of a full key is
                // refused.
                Assert.False(Keys.ValidKey(wert, new DateTime(2016, 1, 1)));
                Assert.False(Keys.FullVersion(wert));
            }
        }

        /// <summary>
        /// Each row pairs a demo key with the first day of the month from which it counts as
        /// expired.
        /// </summary>
        [Theory]
        [InlineData("LICENSE-KEY-2016-PLACEHOLDER-1", 2017, 1)]
        [InlineData("LICENSE-KEY-DEMO-201605-PLACEHOLDER-1", 2016, 5)]
        public void DemoSchluessel_LeerenDieGespeicherteSerialAbIhremDatum(string demo, int jahr, int monat)
        {
            // For the first row ablauf is 2017-01-01 00:00:00, so the first check runs at
            // 2016-12-31 23:59:59.
            DateTime ablauf = new DateTime(jahr, monat, 1);
            using (new RensaRoKey(true, demo))
            {
                // One second before expiry the key is valid and the stored Serial is left
                // untouched.
                Assert.True(Keys.ValidKey(demo, ablauf.AddSeconds(-1)));
                Assert.Equal(demo, WriteToRegistry.GetValue("Serial"));
                // At the expiry instant this call still returns true, but as a side effect it
                // blanks the Serial stored in the registry.
                Assert.True(Keys.ValidKey(demo, ablauf));
                Assert.Equal("", WriteToRegistry.GetValue("Serial"));
                // beim nächsten Start fragt Run wieder nach der Serial
                Assert.False(Keys.ValidKey(WriteToRegistry.GetValue("Serial")));
            }
        }

        [Fact]
        public void WriteToRegistry_SchreibtUndLiestImInstalliertenSchluessel()
        {
            using (new RensaRoKey(true))
            {
                // A value that does not exist in the key reads as the empty string, not null.
                Assert.Equal("", WriteToRegistry.GetValue("MailSend"));
                WriteToRegistry.SetValue("MailSend", "1");
                Assert.Equal("1", WriteToRegistry.GetValue("MailSend"));
            }
        }

        [Fact]
        public void WriteToRegistry_OhneInstallation_MeldetFehlendeRegistry()
        {
            using (new RensaRoKey(false))
            {
                // Assert.Throws matches the exact type, so SetValue must throw a plain Exception
                // here, not a registry-specific subtype.
                Exception ex = Assert.Throws<Exception>(() => WriteToRegistry.SetValue("Serial", ""));
                Assert.Equal("Missing Registry; Please Install Software", ex.Message);
            }
        }

        [Fact]
        public void SystemInfo_NenntSerialUndDemoNurAufWunsch()
        {
            using (new RensaRoKey(true, "4711"))
            {
                // Splitting on Environment.NewLine with None keeps empty lines, so the indices
                // below match the text line by line.
                string[] voll = SystemInfoGetter.GetSystemInfo(false).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                string[] demo = SystemInfoGetter.GetSystemInfo(true).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Equal("Serial Number: 4711", voll[0]);
                Assert.Equal("Username: " + Environment.UserName, voll[1]);
                // Contains on the array needs one whole line equal to this header, so no addresses
                // follow on that same line.
                Assert.Contains("MAC-Addresses: ", voll);
                // The demo text inserts one extra line at index 1; comparing voll from index 1
                // with demo from index 2 shows that every line from the username on is identical.
                Assert.Equal("DEMO VERSION", demo[1]);
                Assert.Equal(voll.Skip(1), demo.Skip(2));
            }
        }

        [Fact]
        public void SendMail_SchicktDieSysteminfoMitVersionAnDenEmpfaenger()
        {
            // der Port aus system.net/mailSettings (die Tests laufen mit der App.config des Programms)
            int port = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port;
            // The key has no Serial, so GetValue gives "" and FullVersion("") is false, which
            // builds the demo variant of the info.
            using (new RensaRoKey(true))
            {
                string info = SystemInfoGetter.GetSystemInfo(!Keys.FullVersion(WriteToRegistry.GetValue("Serial")));
                string version = new MainModel().Version;
                // A delivery that cannot connect is reported through the false return, not through
                // an exception.
                Assert.False(MailSender.SendMail(info, version));   // noch hört niemand zu

                // The listener is started only after the failing attempt, so that attempt finds
                // nothing on the configured port.
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                try
                {
                    // The responder runs on a pool thread because SendMail blocks this thread
                    // until the SMTP conversation ends; Result then waits for the collected text.
                    Task<string> empfang = Task.Run(() => EmpfangeMail(listener));
                    Assert.True(MailSender.SendMail(info, version));
                    string mail = empfang.Result;
                    Assert.Contains("From: " + Config.Default.MailAbsender, mail);
                    Assert.Contains("To: " + Config.Default.MailEmpfaenger, mail);
                    Assert.Contains("Subject: Pensionsplanung " + version, mail);
                    // The info is trimmed before matching, so line breaks around the body do not
                    // affect the comparison.
                    Assert.Contains(info.Trim(), mail);
                }
                finally
                {
                    // Stopping in finally frees the port even when an assertion fails, so a later
                    // run can bind it again.
                    listener.Stop();
                }
            }
        }

        /// <summary>Answers one SMTP client and returns the mail's text (headers and body).</summary>
        private static string EmpfangeMail(TcpListener listener)
        {
            // AcceptTcpClient blocks until SendMail connects; disposing the client closes the
            // stream that reader and writer share.
            using (TcpClient client = listener.AcceptTcpClient())
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                // SMTP lines end in CRLF, and each reply must reach the client before the next
                // command is read, hence NewLine and AutoFlush.
                StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                StringBuilder mail = new StringBuilder();
                // The client sends nothing until it gets the 220 greeting.
                writer.WriteLine("220 localhost");
                // Every command except DATA gets a plain 250, which satisfies greeting, sender and
                // recipient commands; the loop ends on QUIT or when the client closes the
                // connection.
                for (string zeile = reader.ReadLine(); zeile != null && !zeile.StartsWith("QUIT"); zeile = reader.ReadLine())
                {
                    if (zeile.StartsWith("DATA"))
                    {
                        // After 354 the client sends headers and body until a line holding a
                        // single dot; those lines are collected, and the 250 below acknowledges
                        // the whole message.
                        writer.WriteLine("354 go on");
                        while ((zeile = reader.ReadLine()) != ".")
                            mail.AppendLine(zeile);
                    }
                    writer.WriteLine("250 ok");
                }
                // 221 answers QUIT before the connection is closed.
                writer.WriteLine("221 bye");
                return mail.ToString();
            }
        }
    }

    /// <summary>The log file and the public helpers nothing in the program calls.</summary>
    public class HelperTests
    {
        [Fact]
        public void Log_SchreibtInsLogFile()
        {
            // The path is the program's log file under the user's local application data, the same
            // file Log writes to.
            string datei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pensionsplanung", "Pensionsplanung.log");
            // A fresh GUID makes the expected line unique even when the file holds entries from
            // earlier runs.
            string marke = Guid.NewGuid().ToString();
            Log.LogInfo(marke);
            // The expected text also fixes the level, its padding and the logger-name prefix in
            // front of the message.
            Assert.Contains("INFO  Belmero - " + marke, File.ReadAllText(datei));
        }

        [Fact]
        public void DbPathLoader_FindetDieDatenbankImEingestelltenOrdner()
        {
            // A unique temp folder with an empty file under the database name is enough for the
            // loader to accept the folder.
            string ordner = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(ordner, "localdb.mdb"), "");
            // Config.Default holds shared settings, so the old path is saved here and restored in
            // finally.
            string vorher = Config.Default.CurrentDbPath;
            Config.Default.CurrentDbPath = ordner;
            try
            {
                // The expected name is the folder, a backslash and the fixed file name,
                // concatenated.
                Assert.Equal(ordner + @"\localdb.mdb", new DbPathLoader().getDbFullName());
            }
            finally
            {
                Config.Default.CurrentDbPath = vorher;
                Directory.Delete(ordner, true);
            }
        }

        [Fact]
        public void DbPathLoader_JaUndOrdnerdialogAbgebrochen_AendertNichts()
        {
            string ordner = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string vorher = Config.Default.CurrentDbPath;
            Config.Default.CurrentDbPath = ordner;   // ohne localdb.mdb: die Frage "Neue anlegen?" kommt
            // Forms already open before the call are remembered, so the timer only answers forms
            // the loader opens.
            Forms.Form[] offen = Forms.Application.OpenForms.Cast<Forms.Form>().ToArray();
            List<Forms.Form> beantwortet = new List<Forms.Form>();
            try
            {
                // A Windows Forms timer ticks on this thread's message loop; modal dialogs run
                // such a loop, so the ticks fire while getDbFullName waits inside them.
                using (Forms.Timer timer = new Forms.Timer { Interval = 200 })
                {
                    // Ja auf die Frage, dann den Ordnerdialog abbrechen
                    timer.Tick += (s, e) =>
                    {
                        foreach (Forms.Form f in Forms.Application.OpenForms.Cast<Forms.Form>().Except(offen).Except(beantwortet).ToArray())
                        {
                            beantwortet.Add(f);
                            // The first new form gets Yes and every later one Cancel; setting
                            // DialogResult on a modal form closes it and hands that result to its
                            // caller.
                            f.DialogResult = beantwortet.Count == 1 ? Forms.DialogResult.Yes : Forms.DialogResult.Cancel;
                        }
                    };
                    timer.Start();
                    // With the folder choice cancelled, the loader returns an empty string.
                    Assert.Equal("", new DbPathLoader().getDbFullName());
                }
                // Exactly two forms, the question and the folder choice, must have appeared.
                Assert.Equal(2, beantwortet.Count);
                // The setting still points at the folder without a database.
                Assert.Equal(ordner, Config.Default.CurrentDbPath);
            }
            finally
            {
                Config.Default.CurrentDbPath = vorher;
                Directory.Delete(ordner, true);
            }
        }

        [Fact]
        public void Decryptor_EntschluesseltEineDesDatei()
        {
            // 0–9 give 10 digits, 10–99 give 180 and 100–499 give 1200; with 499 commas that is
            // 1889 bytes, so decryption has to join several blocks.
            string text = string.Join(",", Enumerable.Range(0, 500));   // mehr als ein 1024-Byte-Block
            string verschluesselt = Path.GetTempFileName(), entschluesselt = Path.GetTempFileName();
            using (DES des = DES.Create())
            {
                // DES takes an 8-byte key and IV, so the eight ASCII characters fill both;
                // DecryptFile gets the same string.
                des.Key = des.IV = Encoding.ASCII.GetBytes("Schluess");
                // Disposing the CryptoStream writes the final padded block and closes the file
                // before it is decrypted.
                using (CryptoStream ziel = new CryptoStream(File.Create(verschluesselt), des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    ziel.Write(bytes, 0, bytes.Length);
                }
            }
            Decryptor.DecryptFile(verschluesselt, entschluesselt, "Schluess");
            // ReadAllText reads UTF-8 by default, the encoding the text had before encryption.
            Assert.Equal(text, File.ReadAllText(entschluesselt));
            File.Delete(verschluesselt);
            File.Delete(entschluesselt);
        }

        [Fact]
        public void ImageGenerator_ZeichnetScoreLinieUndMarken()
        {
            // The image is 200 pixels wide; y = 10 samples the upper half and y = 40 the lower
            // half.
            using (Bitmap bild = ImageGenerator.GetScoreImage(0.25))
            {
                Assert.Equal(Color.Black.ToArgb(), bild.GetPixel(51, 10).ToArgb());    // Linie bei 200 * 0.25 = 50, ±1
                // Blue marks are checked at x = 0 and x = 100 in the upper half and at x = 199 in
                // the lower half.
                Assert.Equal(Color.Blue.ToArgb(), bild.GetPixel(0, 10).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bild.GetPixel(100, 10).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bild.GetPixel(199, 40).ToArgb());
                Assert.Equal(0, bild.GetPixel(150, 10).A);                              // obere Hälfte bleibt durchsichtig
                // To the right of the score line, the lower half carries a fill whose colour the
                // test fixes for a score of 0.25.
                Assert.Equal(Color.FromArgb(191, 64, 0).ToArgb(), bild.GetPixel(150, 40).ToArgb());
            }
            // With 0.5 the line falls at x = 100, the same column as the middle mark.
            using (Bitmap bild = ImageGenerator.GetScoreImage(0.5))
            {
                Assert.Equal(Color.Black.ToArgb(), bild.GetPixel(100, 10).ToArgb());   // die Linie gewinnt über die Mitte
            }
        }
    }
}
