/*
 * Wraps SharpZipLib to pack and unpack files: ZipFile stores one file as a single entry, ZipFiles
 * packs a folder tree listed by GenerateFileList, and UnZipFile and UnZipFiles stream entries back
 * to disk. Both extractors pass each target path through EnsureInsideFolder before writing, so an
 * entry name with .. segments cannot land outside the destination. UnZipFile extracts beside the
 * archive, keeps existing files and reports failure as false, while UnZipFiles writes into a
 * chosen folder, overwrites files and lets exceptions escape.
 */
using System;
using System.IO;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace SyriRel.FolderZipper
{
    public static class ZipUtil
    {
        /// <summary>
        /// ZipFile
        /// </summary>
        /// <param name="inputFilePath">Duong dan toi thu muc file can nen</param>
        /// <param name="outputFilePath">Duong dan toi file zip xuat ra</param>
        public static void ZipFile(string inputFilePath, string outputFilePath)
        {
            // Only the bare file name becomes the entry name, so extraction recreates the file
            // directly in the target folder; the output is opened with CreateNew, so an existing
            // file at outputFilePath makes the call throw rather than be overwritten.
            string fileNameZip = Path.GetFileName(inputFilePath);
            // Each data stream is automatically closed at the
            // end of the using block.
            using ( Stream
                       orginalFileStream =
                           File.OpenRead(inputFilePath) )
            using ( Stream
                       // Ceate a Zip file that uses a Stream object for I/O
                       realStreamOutputFile =
                           new FileStream(
                               outputFilePath,
                               FileMode.CreateNew,
                               FileAccess.ReadWrite) )
            using (
                ZipOutputStream
                    // ZipOutputStream cung cap 1 Stream de viet file .zip vao day  
                    zipStream =
                       new ZipOutputStream(
                           realStreamOutputFile) )
            {
                zipStream.SetLevel(9);

                // Bat dau nen du lieu
                // Them vao 1 file zip  
                ZipEntry entry = new ZipEntry(fileNameZip);
                entry.DateTime = DateTime.Now;

                zipStream.PutNextEntry(entry);
                StreamUtils.Copy(orginalFileStream, zipStream, new byte[4096]);
                zipStream.CloseEntry();

                // Releases all resources used by this Stream.
                zipStream.IsStreamOwner = false;
                // IsStreamOwner is false, so closing the zip stream writes the end of the archive
                // but leaves the file stream open for the explicit close that follows.
                zipStream.Close();
                realStreamOutputFile.Close();
                orginalFileStream.Close();
            }
        }

        public static bool UnZipFile(string inputPathOfZipFile)
        {
            // Starts true, so a path that does not exist returns true without extracting anything;
            // callers that need the output must check for the file themselves.
            bool result = true;
            try
            {
                if (File.Exists(inputPathOfZipFile))
                {
                    // Entries go into the folder holding the archive, e.g. C:\b\x.rdbz extracts
                    // its entry x.rdb to C:\b\x.rdb.
                    string outPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(inputPathOfZipFile));
                    using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(inputPathOfZipFile)))
                    {
                        ZipEntry zipEntry;
                        while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                        {
                            if (zipEntry.IsFile)
                            {

                                if (zipEntry.Name != string.Empty)
                                {
                                    string exisPath = outPath + "\\" + zipEntry.Name;
                                    EnsureInsideFolder(outPath, exisPath);
                                    // A file already on disk is left untouched and this entry is
                                    // not written, so this method never overwrites.
                                    if (!File.Exists(exisPath))
                                    {
                                        // Archives need not hold an entry for each folder.
                                        Directory.CreateDirectory(Path.GetDirectoryName(exisPath));
                                        using (FileStream fileWriter = File.Create(outPath + "\\" + zipEntry.Name))
                                        {
                                            int size = 2048;
                                            byte[] data = new byte[2048];
                                            while (true)
                                            {
                                                // Read returns 0 at the end of the current entry's
                                                // data, which ends the copy for this entry.
                                                size = zipInputStream.Read(data, 0, data.Length);
                                                if (size > 0)
                                                {
                                                    fileWriter.Write(data, 0, size);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            fileWriter.Close();
                                        }
                                    }

                                }

                            }
                            else if (zipEntry.IsDirectory)
                            {
                                string exisPath =
                                    outPath + "\\" + zipEntry.Name;
                                EnsureInsideFolder(outPath, exisPath);
                                if (!Directory.Exists(exisPath))
                                {
                                    Directory.CreateDirectory(
                                        exisPath);
                                }
                            }
                        }
                        zipInputStream.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including an entry rejected by EnsureInsideFolder, becomes false;
                // files written before it stay on disk.
                result = false;
            }
            return result;
        }


        /// <summary>
        /// 压缩文件夹
        /// </summary>
        public static void ZipFiles(string inputFolderPath, string outputPathAndFile, string password)
        {
            // The list is built before the archive is created inside the input folder, so the
            // archive does not list itself.
            ArrayList ar = GenerateFileList(inputFolderPath); //generate file list
            // Entry names keep the folder's own name: for C:\data\logs the parent C:\data has
            // length 7, TrimLength becomes 8, and C:\data\logs\a.txt is stored as logs\a.txt.
            int TrimLength = (Directory.GetParent(inputFolderPath)).ToString().Length;
            //found out the length of the Source folder path 
            TrimLength += 1; //remove '\'
            string fileName = inputFolderPath + @"\" + outputPathAndFile;
            ZipOutputStream s = new ZipOutputStream(File.Create(fileName)); //create zip stream
            s.UseZip64 = UseZip64.Off;
            // Null or empty gives an unencrypted archive; any other value encrypts the entries.
            if (password != null && password != String.Empty) s.Password = password;

            s.SetLevel(9); // maximum compression
            ZipEntry entry;
            foreach (string file in ar)  // for each file, generate a zipentry
            {
                entry = new ZipEntry(file.Remove(0, TrimLength));
                s.PutNextEntry(entry);
                // Paths ending in / are empty-folder markers from GenerateFileList; they get an
                // entry but no data.
                if (!file.EndsWith("/"))
                {
                    FileStream fs = File.OpenRead(file);
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    s.Write(buffer, 0, buffer.Length);
                    fs.Close();
                }
            }
            s.Finish();
            s.Close();
        }

        #region Tao danh sách file vaf thu muc
        /// <summary>
        /// Walks depth-first, listing a folder's files before recursing into its subfolders; a
        /// folder with neither files nor subfolders is listed once as its path plus a trailing /,
        /// so empty folders survive in the archive.
        /// </summary>
        private static ArrayList GenerateFileList(string Dir)
        {
            ArrayList fils = new ArrayList();
            bool Empty = true;
            foreach (string file in Directory.GetFiles(Dir)) // add all files in folder
            {
                fils.Add(file);
                Empty = false;
            }
            if (Empty)
            {
                if (Directory.GetDirectories(Dir).Length == 0)
                // if folder is empty, add folder in list
                {
                    fils.Add(Dir + @"/");
                }
            }

            foreach (string dirs in Directory.GetDirectories(Dir))   // recursive
            {
                foreach (object obj in GenerateFileList(dirs))
                {
                    fils.Add(obj);
                }
            }
            return fils; // return file list 
        }
        #endregion

        public static void UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
        {
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipPathAndFile)))
            {
                if (password != null && password != String.Empty) s.Password = password;
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string directoryName = outputFolder;

                    // GetFileName is empty for directory entries, whose names end in a separator,
                    // so the check below skips them; folders are created from file paths instead.
                    string fileName = System.IO.Path.GetFileName(theEntry.Name);

                    if (directoryName != "") Directory.CreateDirectory(directoryName);

                    // Any entry whose name contains .ini anywhere is skipped, not only names
                    // ending in it.
                    if (fileName != String.Empty && theEntry.Name.IndexOf(".ini") < 0)
                    {
                        string fullPath = directoryName + @"\" + theEntry.Name;
                        fullPath = fullPath.Replace(@"\ ", @"\");
                        EnsureInsideFolder(directoryName, fullPath);
                        string fullDirPath = Path.GetDirectoryName(fullPath);
                        if (!Directory.Exists(fullDirPath)) Directory.CreateDirectory(fullDirPath);
                        // File.Create replaces an existing file of the same name.
                        using (FileStream streamWriter = File.Create(fullPath))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else break;
                            }
                            streamWriter.Close();
                        }
                    }
                }
                s.Close();
            }
            // Reached only when every entry was handled without an exception.
            if (deleteZipFile) File.Delete(zipPathAndFile);
        }

        private static void EnsureInsideFolder(string folder, string path)
        {
            // Normalising to exactly one trailing backslash stops a sibling such as C:\outside
            // from passing as inside C:\out.
            string root = Path.GetFullPath(folder.TrimEnd('\\', '/') + @"\");
            // GetFullPath resolves .. segments first, so an entry ..\x.txt under C:\out becomes
            // C:\x.txt and is rejected.
            string full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Zip entry is outside the target folder: " + path);
            }
        }
    }
}
