/*
 * Holds one registry value's name, kind and data for serialization.
 */
using Microsoft.Win32;
using System;

namespace UpdatableRSUtil
{
    [Serializable]
    public class RegistryKeyValueBackup
    {
        public string Name { get; set; }
        public RegistryValueKind Type { get; set; }
        public Object Value { get; set; }
    }
}
