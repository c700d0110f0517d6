using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace ValteMex.Diagnostics
{
    /// <summary>
    /// One element of a task group; DiagnosticsEngine builds it from its XmlNode and runs it.
    /// </summary>
    abstract class Task
    {
        public abstract string Description { get; }

        public abstract void Run(ZipOutputStream zipStream, IDictionary<string, string> dupWatcher);

        /// <summary>
        /// A missing optional attribute gives ""; a missing required one throws.
        /// </summary>
        protected static string GetAttribute(XmlNode node, string name, bool optional)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null)
            {
                return attribute.Value;
            }
            if (optional)
            {
                return string.Empty;
            }
            throw new XmlException(string.Format("{0} needs the attribute {1}", node.Name, name));
        }

        /// <summary>
        /// A missing attribute gives defaultValue; one that is not true or false gives valueIfInvalid.
        /// </summary>
        protected static bool GetAttributeAsBool(XmlNode node, string name, bool defaultValue, bool valueIfInvalid)
        {
            string value = GetAttribute(node, name, true);
            bool result;
            if (value.Length == 0)
            {
                return defaultValue;
            }
            return bool.TryParse(value, out result) ? result : valueIfInvalid;
        }

        protected void AddFileToZip(string file, string entryName, ZipOutputStream zipStream)
        {
            ZipEntry entry = new ZipEntry(ZipEntry.CleanName(entryName));
            entry.DateTime = File.GetLastWriteTime(file);
            zipStream.PutNextEntry(entry);
            using (FileStream stream = File.OpenRead(file))
            {
                stream.CopyTo(zipStream);
            }
            zipStream.CloseEntry();
        }
    }
}
