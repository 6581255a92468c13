using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace BrateLin.Engine
{
    /// <summary>
    /// The user's settings, kept as JSON in settings.json under CommonApplicationData\BRATELIN.
    /// </summary>
    public sealed class BrateLinSettings
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };

        /// <summary>Where Load and Save keep the settings; tests point it at a temp file.</summary>
        public static string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRATELIN", "settings.json");

        /// <summary>"carbon" is the dark theme; anything else is light.</summary>
        public string Theme { get; set; } = "light";
        /// <summary>Name shown in window titles; empty means the product name.</summary>
        public string DisplayName { get; set; } = "";
        /// <summary>USB storage policy: allow, read-only or block.</summary>
        public string UsbPolicy { get; set; } = "allow";

        /// <summary>The saved settings, or defaults when there is no file.</summary>
        public static BrateLinSettings Load()
        {
            return File.Exists(FilePath) ? Read(FilePath) : new BrateLinSettings();
        }

        /// <summary>Writes the settings to <see cref="FilePath"/>.</summary>
        public void Save()
        {
            Write(FilePath);
        }

        /// <summary>Reads settings from a file; throws when it holds none of the settings.</summary>
        public static BrateLinSettings Read(string path)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object
                    || !doc.RootElement.EnumerateObject().Any(p => typeof(BrateLinSettings).GetProperty(p.Name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null))
                    throw new InvalidDataException("The file holds no settings: " + path);
                return doc.RootElement.Deserialize<BrateLinSettings>(Json);
            }
        }

        /// <summary>Writes the settings to a file, making its folder if needed.</summary>
        public void Write(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(this, Json));
        }
    }
}
