/*
 * Checks SyriRel's helper libraries on their own, outside the scan engine: case handling of ignore
 * keywords, RegistryUtil's hive names, and how it creates, finds and deletes keys. It also checks
 * what both loggers write for an exception and that a zip round trip keeps subfolders. These tests
 * share the registry with the other test classes, so each one creates or deletes the keys it
 * relies on.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SyriRel.FolderZipper;
using SyriRel.Ignore;
using SyriRel.Logger;
using SyriRel.RegistryUtility;
using Xunit;

// Every test shares one registry (MONO_REGISTRY_PATH of the run), so none run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyriRel.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void KeywordIsAddedOnceWhateverItsCaseAndRemoved()
        {
            // The keyword calls are made with the SyriRel key present, because it may not exist
            // yet when this test runs first.
            RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel");
            Ignores.add_keyword("Temp");
            Ignores.add_keyword("TEMP");
            // Adding a keyword that differs only in case leaves a single entry, read back as TEMP.
            Assert.Equal(new[] { "TEMP" }, Ignores.get_keywords());

            Ignores.remove_keyword("temp");
            Assert.Empty(Ignores.get_keywords());
        }

        [Fact]
        public void HiveNamesAcceptShortAndLongForms()
        {
            Assert.Same(Registry.LocalMachine, RegistryUtil.GetHiveRegistryKey("HKLM"));
            Assert.Same(Registry.LocalMachine, RegistryUtil.GetHiveRegistryKey("HKEY_LOCAL_MACHINE"));
            Assert.Same(Registry.CurrentUser, RegistryUtil.GetHiveRegistryKey("HKCU"));
            Assert.Same(Registry.ClassesRoot, RegistryUtil.GetHiveRegistryKey("HKEY_CLASSES_ROOT"));
            // Hive names are matched by case, so "hklm" is rejected.
            Assert.Throws<ArgumentException>(() => RegistryUtil.GetHiveRegistryKey("hklm"));

            string subPath;
            Assert.Same(Registry.Users, RegistryUtil.GetHive("HKU", out subPath));
            Assert.Equal("", subPath);
            RegistryUtil.GetHive(@"HKEY_CURRENT_USER\Software\A", out subPath);
            Assert.Equal(@"Software\A", subPath);
            // A path that ends in a backslash is rejected rather than read as the key before it.
            Assert.Throws<ArgumentException>(() => RegistryUtil.GetKey(@"HKLM\SOFTWARE\"));
        }

        [Fact]
        public void KeysAreCreatedFoundByEitherFormAndDeletedQuietly()
        {
            RegistryUtil.CreateKey(@"HKCU\Software\SyriRelTest\Child");
            Assert.NotNull(RegistryUtil.GetKey(@"HKEY_CURRENT_USER\Software\SyriRelTest\Child"));

            // Deleting the parent takes Child with it. The second delete, of a key already gone,
            // must not throw.
            RegistryUtil.DeleteKey(@"HKCU\Software\SyriRelTest");
            Assert.Null(RegistryUtil.GetKey(@"HKCU\Software\SyriRelTest"));
            RegistryUtil.DeleteKey(@"HKCU\Software\SyriRelTest");
        }

        static string Temp()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void AnExceptionNeverThrownIsLoggedAndLaterLinesFollowIt()
        {
            string dir = Temp();
            foreach (ILogger log in new ILogger[] { new PlainTextLogger(dir + "/plain.log"), new TimeStampLogger(dir + "/stamped.log") })
            {
                // The exception is logged without being thrown, so it has no stack trace. Each
                // logger must still write its message and then the line after it.
                log.Log(new Exception("never thrown"));
                log.Log("after");
            }
            foreach (string name in new[] { "/plain.log", "/stamped.log" })
            {
                string text = File.ReadAllText(dir + name);
                Assert.Contains("Exception occured: never thrown", text);
                Assert.Contains("after", text);
            }
        }

        [Fact]
        public void AFolderZippedWithItsSubfoldersIsExtractedWhole()
        {
            string dir = Temp(), other = Temp();
            Directory.CreateDirectory(dir + "/logs/sub");
            File.WriteAllText(dir + "/logs/sub/a.log", "x");
            // ZipFiles puts the archive at ..\\logs.zip, beside the logs folder, where File.Move
            // finds it. Extracting in another folder must rebuild logs/sub/a.log next to the
            // archive.
            ZipUtil.ZipFiles(dir + "/logs", "..\\logs.zip", null);
            File.Move(dir + "/logs.zip", other + "/logs.zip");
            Assert.True(ZipUtil.UnZipFile(other + "/logs.zip"));
            Assert.Equal("x", File.ReadAllText(other + "/logs/sub/a.log"));
        }
    }
}
