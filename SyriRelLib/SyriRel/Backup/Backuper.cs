/*
 * Drives the life of a registry backup file in a Backups folder under the data store path:
 * newBackup picks a fresh name, each backup call appends one registry section's tree to it,
 * archive compresses it to .rdbz and deletes the raw file, and restore unpacks an archive back
 * into the registry. The name is held in a static field, so newBackup must run before backup or
 * archive.
 */
using System;
using System.IO;
using SyriRel.FolderZipper;
using SyriRel.RegistryUtility;
using SyriRel.Logger;

namespace SyriRel.Backup
{
    public partial class Backuper
    {
        static string currentBackupFile = "";
        static string backupsDir = DataStore.Store.Path;
        static UpdatableRSUtil.RegistryBackuper backuper = new UpdatableRSUtil.RegistryBackuper();

        public static void newBackup()
        {
            string backupDir = backupsDir + "Backups/";
            // DateTime.Now.ToString() is culture-formatted, so spaces, slashes, backslashes and
            // colons are replaced to get a legal file name, e.g. a time part 17:06:07 becomes
            // 17-06-07.
            currentBackupFile = backupDir + DateTime.Now.ToString().Replace(" ", "_").Replace("/", "-").Replace("\\", "-").Replace(":", "-") + ".rdb";
            if ( !Directory.Exists( backupDir ) )
            {
                Directory.CreateDirectory( backupDir );
            }
        }

        public static void backup( string strRegistrySection )
        {
            try
            {
                backuper.Backup( strRegistrySection, currentBackupFile );
            }
            catch ( Exception e )
            {
                // Logged and passed on, so a caller does not go ahead without the backup.
                LogManager.Log(Modules.ERRORS, e);
                throw;
            }
        }

        public static void archive()
        {
            ZipUtil.ZipFile(currentBackupFile, backupsDir + "\\Backups\\" + Path.GetFileNameWithoutExtension(currentBackupFile) + ".rdbz");
            File.Delete(currentBackupFile);
        }

        public static void restore(string file)
        {
            // The extracted .rdb is looked for here rather than beside the given file, so the
            // archive must lie in this Backups folder, where UnZipFile places its contents.
            string backupFile = backupsDir + "\\Backups\\" + Path.GetFileNameWithoutExtension(file) + ".rdb";
            
            try
            {
                // UnZipFile reports failure by returning false; without the extracted file the
                // blacklist below is left as it is.
                if (!ZipUtil.UnZipFile(file) || !File.Exists(backupFile))
                    throw new FileNotFoundException("The backup could not be extracted.", backupFile);
                //--bypass KeyPermission
                RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel\BlackList");
                // Deleting the key first leaves the blacklist with only the backed-up values,
                // because the restore adds and overwrites values but removes none.
                RegistryUtil.DeleteKey(@"HKLM\SOFTWARE\SyriRel\BlackList");
                
                backuper.Restore(backupFile);
            }
            catch (Exception e)
            {
                LogManager.Log(Modules.ERRORS, e);
            }
            finally
            {
                File.Delete(backupFile);
            }

        }
        public static void remove(string file)
        {
            File.Delete(file);
        }
    }
}
