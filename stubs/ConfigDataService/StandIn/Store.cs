// Stand-in for the database of the configuration data service (CDS): one local XML file holding
// every table of the stand-in, so that what one program or part writes the other reads back.
using System;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Linq;
using System.Xml.Linq;

namespace ConfigDataService.StandIn
{
    /// <summary>
    /// The store file of the CDS stand-in. Each entry is one value under a key, serialized with the
    /// DataContractSerializer. The file's path comes from the application setting
    /// <c>CdsStoreFile</c> (environment variables expanded, a relative path taken in the common
    /// application data folder); without it the store is Velvodex/CdsStore.xml there. A missing file is
    /// an empty system.
    /// </summary>
    public static class Store
    {
        private static readonly object StoreLock = new object();

        public static string FileName { get; set; } = DefaultFileName();

        private static string DefaultFileName()
        {
            var setting = ConfigurationManager.AppSettings["CdsStoreFile"];
            if (string.IsNullOrWhiteSpace(setting))
            {
                setting = Path.Combine("Velvodex", "CdsStore.xml");
            }
            // A relative path lies in the common application data folder, so that every program finds
            // the same store whatever its working folder.
            var path = Environment.ExpandEnvironmentVariables(setting).Replace('\\', Path.DirectorySeparatorChar);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
        }

        /// <summary>
        /// Returns the value stored under key, or the default of T when there is none.
        /// </summary>
        public static T Read<T>(string key)
        {
            lock (StoreLock)
            {
                var entry = FindEntry(Load(), key);
                if (entry == null || entry.FirstNode == null)
                {
                    return default(T);
                }
                using (var reader = entry.Elements().First().CreateReader())
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
                }
            }
        }

        /// <summary>
        /// Stores value under key; a null value removes the entry.
        /// </summary>
        public static void Write<T>(string key, T value)
        {
            lock (StoreLock)
            {
                var document = Load();
                FindEntry(document, key)?.Remove();
                if (value != null)
                {
                    // Serialized to text first: the XElement writer cannot take base64 (byte[]) values.
                    var text = new StringBuilder();
                    using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    {
                        new DataContractSerializer(typeof(T)).WriteObject(writer, value);
                    }
                    document.Root.Add(new XElement("Entry", new XAttribute("Key", key), XElement.Parse(text.ToString())));
                }
                var directory = Path.GetDirectoryName(FileName);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                var temporaryFile = FileName + ".tmp";
                document.Save(temporaryFile);
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                File.Move(temporaryFile, FileName);
            }
        }

        /// <summary>
        /// Reads the value under key (a new T when there is none), lets change modify it and stores it.
        /// </summary>
        public static T Update<T>(string key, Action<T> change) where T : new()
        {
            lock (StoreLock)
            {
                var value = Read<T>(key);
                if (value == null)
                {
                    value = new T();
                }
                change(value);
                Write(key, value);
                return value;
            }
        }

        private static XDocument Load()
        {
            return File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("CdsStore"));
        }

        private static XElement FindEntry(XDocument document, string key)
        {
            foreach (var entry in document.Root.Elements("Entry"))
            {
                if ((string)entry.Attribute("Key") == key)
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
