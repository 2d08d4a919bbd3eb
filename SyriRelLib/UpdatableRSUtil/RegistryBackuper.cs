/*
 * Copies a registry subtree to a file and back with BinaryFormatter: Backup walks keys recursively
 * into a RegistryKeyBackup tree of names, values and children, and SaveBackup appends that tree,
 * so one file can hold several trees in sequence. Restore reads the trees back in order through a
 * binder that admits only the backup types, strings, primitives, their arrays and List<T>, and
 * writes each key and its values back depth-first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SyriRel.RegistryUtility;

namespace UpdatableRSUtil
{
    public class RegistryBackuper
    {
        public TimeSpan StatBackupTime { get; set; }
        public TimeSpan StatRestoreTime { get; set; }
        public long StatTotalKeysBackuped { get; set; }
        public long StatTotalKeysRestored { get; set; }

        public void Backup(string registrySection, string backupFilePath)
        {
            RegistryKeyBackup backup;
            // Opened read-only; long or short hive names such as HKLM\Software\X are accepted.
            using (RegistryKey startKey = RegistryHelper.OpenPath(registrySection))
            {
                backup = this.CollectRegistryData(null, startKey);
            }
            this.SaveBackup(backupFilePath, backup);
        }

        private RegistryKeyBackup CollectRegistryData(RegistryKeyBackup parent, RegistryKey currentKey)
        {
            // Name is the key's full path including its hive, which RestoreValues later hands to
            // CreateKey and Registry.SetValue.
            RegistryKeyBackup current = new RegistryKeyBackup(currentKey.Name);

            foreach (string valueName in currentKey.GetValueNames())
            {
                // Keeps expandable strings such as %SystemRoot%\x as written, so they are restored
                // unexpanded.
                var value = currentKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                var kind = currentKey.GetValueKind(valueName);
                if ( kind != RegistryValueKind.Unknown || value != null )
                {
                    var valueKeyBackup = new RegistryKeyValueBackup();
                    valueKeyBackup.Name = valueName;
                    valueKeyBackup.Type = kind;
                    valueKeyBackup.Value = value;
                    current.Values.Add(valueKeyBackup);
                }
            }

            foreach (string child in currentKey.GetSubKeyNames())
            {
                // A subkey that throws SecurityException is left out together with everything
                // beneath it.
                try
                {
                    using ( var childKey = currentKey.OpenSubKey(child) )
                        CollectRegistryData(current, childKey);
                }
                catch (SecurityException) 
                { 
                }
            }

            if (parent == null)
            {
                parent = current;
            }
            else
            {
                parent.Children.Add(current);
            }

            // The root call returns its new node; recursive calls attach the node to the parent
            // and their return value is ignored.
            return parent;
        }

        private void SaveBackup(string backupFilePath, RegistryKeyBackup backup)
        {
            // Appending lets several backup calls after one newBackup collect multiple sections in
            // one file.
            using (FileStream fs = new FileStream(backupFilePath, File.Exists(backupFilePath) ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                BinaryFormatter bf = new BinaryFormatter();
 
                bf.Serialize(fs, backup);
            }
        }

        public void Restore(string backupFilePath)
        {
            using (FileStream fs = new FileStream(backupFilePath, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new BackupTypeBinder();
                RegistryKeyBackup backup = null;
                // Trees are read until the stream is exhausted, matching the appends in
                // SaveBackup; each is restored before the next is read.
                while (fs.Position < fs.Length)
                {
                    backup = (RegistryKeyBackup)bf.Deserialize(fs);
                    this.RestoreValues(backup);
                }
            }
        }

        private void RestoreValues(RegistryKeyBackup currentKey)
        {
            try
            {
                // Key creation and every value write swallow their errors, so one failure does not
                // stop the rest of the tree; values absent from the backup stay in the registry.
                RegistryUtil.CreateKey(currentKey.Path);
            }
            catch (Exception) 
            {
                // createkey failed
            }

            for (int i = 0; i < currentKey.Values.Count; i++)
            {
                RegistryKeyValueBackup valueKeyBackup = currentKey.Values[i];
                try
                {
                    // The stored kind is passed back, so a DWORD stays a DWORD rather than being
                    // inferred from the object.
                    Registry.SetValue(currentKey.Path, valueKeyBackup.Name, valueKeyBackup.Value, valueKeyBackup.Type);
                }
                catch (Exception)
                {
                }
            }

            for (int i = 0; i < currentKey.Children.Count; i++)
            {
                RegistryKeyBackup childrenKey = currentKey.Children[i];
                this.RestoreValues(childrenKey);
            }
        }

        /// <summary>
        /// Limits the types that may be read back from a backup file.
        /// </summary>
        private sealed class BackupTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false an unresolvable name yields null and is rejected like
                // any type outside the list.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in backup file: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by element type, so string[] for multi-string values and
                // byte[] for binary values pass; List<T> passes only if T does, and a
                // Dictionary<string,string> is refused.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    if (type.GetGenericTypeDefinition() != typeof(List<>))
                    {
                        return false;
                    }
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return type == typeof(RegistryKeyBackup)
                    || type == typeof(RegistryKeyValueBackup)
                    || type == typeof(RegistryValueKind)
                    || type == typeof(string)
                    || type.IsPrimitive;
            }
        }
    }
}
