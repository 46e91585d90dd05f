using System;
using System.IO;

namespace teltaVik.Reports
{
    /// <summary>
    /// Ermittelt und prüft den Ausgabeordner für Reports und Exporte.
    /// </summary>
    public static class ReportOutputHelper
    {
        /// <summary>
        /// Ordner "teltaVik" unter Dokumente des Benutzers (ohne zu prüfen, ob er existiert)
        /// </summary>
        public static string GetOutputDirectory()
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
            return Path.Combine(documents, "teltaVik");
        }

        /// <summary>
        /// Legt den Ordner bei Bedarf an und prüft, ob er beschreibbar ist
        /// </summary>
        public static bool ValidateOutputDirectory(string directory, out string error)
        {
            error = string.Empty;

            try
            {
                Directory.CreateDirectory(directory);

                // Schreibtest mit einer temporären Datei
                string testFile = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(testFile, "");
                File.Delete(testFile);
                return true;
            }
            catch (Exception ex)
            {
                error = $"Der Ausgabeordner kann nicht verwendet werden:\n\n{directory}\n\nDetails: {ex.Message}";
                return false;
            }
        }
    }
}
