using System;
using Microsoft.Win32;
using SyriRel.Ignore;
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
            RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel");
            Ignores.add_keyword("Temp");
            Ignores.add_keyword("TEMP");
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
            Assert.Throws<ArgumentException>(() => RegistryUtil.GetHiveRegistryKey("hklm"));

            string subPath;
            Assert.Same(Registry.Users, RegistryUtil.GetHive("HKU", out subPath));
            Assert.Equal("", subPath);
            RegistryUtil.GetHive(@"HKEY_CURRENT_USER\Software\A", out subPath);
            Assert.Equal(@"Software\A", subPath);
            Assert.Throws<ArgumentException>(() => RegistryUtil.GetKey(@"HKLM\SOFTWARE\"));
        }

        [Fact]
        public void KeysAreCreatedFoundByEitherFormAndDeletedQuietly()
        {
            RegistryUtil.CreateKey(@"HKCU\Software\SyriRelTest\Child");
            Assert.NotNull(RegistryUtil.GetKey(@"HKEY_CURRENT_USER\Software\SyriRelTest\Child"));

            RegistryUtil.DeleteKey(@"HKCU\Software\SyriRelTest");
            Assert.Null(RegistryUtil.GetKey(@"HKCU\Software\SyriRelTest"));
            RegistryUtil.DeleteKey(@"HKCU\Software\SyriRelTest");
        }
    }
}
