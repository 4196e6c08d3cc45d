/*
 * Finds the folder holding localdb.mdb, asking the user through Windows Forms dialogs when the
 * configured folder is missing or lacks the file. The chosen folder is stored in Config.Default
 * and saved, so later runs start from it. The user can create a new database by copying
 * localdb.mdb from the working directory, or point to an existing folder; an empty string means
 * the user cancelled.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Pensionsplanung.BusinessLayer {
    public class DbPathLoader {
      public DbPathLoader() {
      }


      public string getDbFullName() {
         if (! Config.Default.CurrentDbPath.Equals("")) {
              DirectoryInfo currentPath = new DirectoryInfo(Config.Default.CurrentDbPath);
              if (currentPath.Exists && ContainsDb(currentPath)) {
                  return Config.Default.CurrentDbPath + @"\localdb.mdb";
              }
          }
          // The first choice opens a folder dialog that allows new folders and copies the database
          // there.
          if (MessageBox.Show("Datenbank nicht gefunden. Neue anlegen?", "DB not found", MessageBoxButtons.YesNo) == DialogResult.Yes) {
              return CopyToFolder(SelectPathWithDialog(true));
          } else {
              // The chosen folder is saved before it is checked; the recursive call re-checks it
              // and asks again until a valid folder is chosen or the dialog is cancelled.
              Config.Default.CurrentDbPath = SelectPathWithDialog(false);
              Config.Default.Save();
              if (Config.Default.CurrentDbPath.Equals("")) {
                  return "";
              }
              return getDbFullName();
          }
      }

      public static String ConvertToConnectionString(String path) {
          // Returns the path unchanged.
          return path;
      }

      private bool ContainsDb(DirectoryInfo currentPath) {

          FileInfo[] fileInfoList = currentPath.GetFiles();

          foreach (FileInfo fileInfo in fileInfoList) {
              // Matches the file name exactly and case-sensitively.
              if (fileInfo.Name.Equals("localdb.mdb")) {
                 return true;
              }
          }
          return false;
      }

      private string CopyToFolder(string path) {
          if (path.Equals("")) {
              return "";
          }
          // The relative name resolves against the current working directory.
          FileInfo currentDB = new FileInfo(@"localdb.mdb");
          Config.Default.CurrentDbPath = path;
          Config.Default.Save();
          currentDB.CopyTo(path + @"\localdb.mdb");
          return path + @"\localdb.mdb";
      }

      public string SelectPathWithDialog(bool AllowsCreateNewFolder) {
          using (FolderBrowserDialog dbFolderDialog = new FolderBrowserDialog()) {
              dbFolderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
              dbFolderDialog.Description = "Bitte Verzeichnis wählen";
              dbFolderDialog.ShowNewFolderButton = AllowsCreateNewFolder;
              // Starts in the user's Personal folder; cancelling returns an empty string.
              if (dbFolderDialog.ShowDialog() == DialogResult.OK) {
                  return dbFolderDialog.SelectedPath;
              }
          }
          return "";
      }

    }
}
