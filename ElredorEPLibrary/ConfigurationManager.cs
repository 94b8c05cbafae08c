using System;
using System.Xml;

namespace ElredorEPLibrary
{
    /// <summary>
    /// The settings that a program loads once from its XML file; passwords stand in it as
    /// Password entries, each with a key and a user attribute.
    /// </summary>
    public class ConfigurationManager
    {
        private static readonly ConfigurationManager instance = new ConfigurationManager();
        private readonly XmlDocument settings = new XmlDocument();

        public static ConfigurationManager Instance
        {
            get { return instance; }
        }

        public void Initialize(string path)
        {
            settings.Load(path);
        }

        public string PasswordForKey(string key, string user)
        {
            foreach (XmlElement entry in settings.GetElementsByTagName("Password"))
            {
                if (entry.GetAttribute("key") == key && entry.GetAttribute("user") == user)
                {
                    return entry.InnerText;
                }
            }
            throw new Exception("No password for key " + key);
        }
    }
}
