/*
 * Saves and loads ClientUiSettings as indented JSON in one fixed file under the folder from
 * Constants.GetAppDataFolder. Neither direction throws: Get returns null when the folder is
 * unknown, the file is absent, or reading or parsing fails, and Set logs and drops write errors.
 */
using CaltaVex.Models.Interface;
using Newtonsoft.Json;
using ServiceStack.Logging;
using System;
using System.IO;

namespace CaltaVex.Repository
{
    public class JsonClientUiSettingsDao
    {
        private const string FileName = "clientUiSettings.json";
        static readonly ILog Log = LogManager.GetLogger(typeof(JsonClientUiSettingsDao));

        private static FileInfo GetFile()
        {
            var folder = Constants.GetAppDataFolder();
            // A null or empty folder gives no file, which Get reports as null settings and Set
            // treats as nothing to do.
            return string.IsNullOrEmpty(folder) ? null : new FileInfo(Path.Combine(folder, FileName));
        }

        public ClientUiSettings Get()
        {
            var file = GetFile();
            if (file == null)
            {
                Log.Info("FileInfo for ui settings retrieve fail. Folder might not exist.");
                return null;
            }

            if (!file.Exists) return null;

            try
            {
                var content = File.ReadAllText(file.FullName);
                // A file holding only the JSON literal null also yields null.
                return JsonConvert.DeserializeObject<ClientUiSettings>(content);
            }
            catch (Exception ex)
            {
                Log.Error("Read file and deserialize fail.", ex);
                return null;
            }
        }

        public void Set(ClientUiSettings settings)
        {
            var file = GetFile();
            if (file == null) return;

            try
            {
                var content = JsonConvert.SerializeObject(settings, Formatting.Indented);
                // The whole file is replaced on each save; a missing folder makes the write throw,
                // and that lands in the catch below.
                File.WriteAllText(file.FullName, content);
            }
            catch (Exception ex)
            {
                Log.Error("Save menu settings fail", ex);
            }
        }
    }
}
