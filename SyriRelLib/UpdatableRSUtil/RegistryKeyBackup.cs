/*
 * Holds a registry key's path, its child keys and its values as a serializable tree. Both
 * constructors create empty lists, so new instances never start with null collections.
 */
using System.Collections.Generic;

namespace UpdatableRSUtil
{
    /// <summary>
    /// The parameterless constructor lets serializers build instances before setting the
    /// properties.
    /// </summary>
    [System.Serializable]
    public class RegistryKeyBackup
    {
        public string Path { get; set; }
        public List<RegistryKeyBackup> Children { get; set; }
        public List<RegistryKeyValueBackup> Values { get; set; }

        public RegistryKeyBackup()
        {
            this.Children = new List<RegistryKeyBackup>();
            this.Values = new List<RegistryKeyValueBackup>();
        }

        public RegistryKeyBackup(string path)
        {
            this.Path = path;
            this.Children = new List<RegistryKeyBackup>();
            this.Values = new List<RegistryKeyValueBackup>();
        }
    }
}
