using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Torviza.SaveFile
{
    /// <summary>
    /// A key/value file. Values are kept as invariant text in memory and reach the disk on Save,
    /// together with the application version that saved them.
    /// </summary>
    public class SaveFile
    {
        private class Content
        {
            public string Version { get; set; }
            public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        }

        private readonly string path;
        private readonly Content content;

        public SaveFile(string folder, string file)
        {
            path = Path.Combine(folder, file);
            content = File.Exists(path)
                ? JsonSerializer.Deserialize<Content>(File.ReadAllText(path))
                : new Content();
        }

        public static bool Exists(string folder, string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public int DataCount => content.Data.Count;

        /// <summary>
        /// The version of the application that last saved the file; null if it never saved one.
        /// </summary>
        public string GetVersion()
        {
            return content.Version;
        }

        public bool ContainsKey(string key)
        {
            return content.Data.ContainsKey(key);
        }

        /// <summary>
        /// Throws KeyNotFoundException when the key is absent.
        /// </summary>
        public T ReadValue<T>(string key)
        {
            string text = content.Data[key];
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), text);
            }
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        public void WriteValue<T>(string key, T value)
        {
            content.Data[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void RemoveValue(string key)
        {
            content.Data.Remove(key);
        }

        public void Save()
        {
            content.Version = Application.version;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(content));
        }
    }
}
