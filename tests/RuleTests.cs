/*
 * Checks the error exits and lower-level rules that the jobs depend on. Argument and help-package
 * failures go through Host and check exit codes. Registry, DB2Resource and MessageFilter are
 * called in-process, and the registry tests use real HKEY_CURRENT_USER keys under a fresh GUID
 * subkey. Each registry test deletes the shared test tree when it finishes.
 */
using System;
using System.Globalization;
using System.IO;
using CommonToolsRegistryComponent;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.Win32;
using Xunit;
using Registry = CommonToolsRegistryComponent.Registry;

namespace CommonToolReg.Tests
{
    /// <summary>The error paths and rules that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// In-process tests use the current user hive, not a Host sandbox.
        /// </summary>
        const string TestKeys = @"HKEY_CURRENT_USER\Software\CommonToolRegTests";

        [Fact]
        public void ParseArgsRejectsNoModeNoVisualStudioNoInstallDirAndNoInstallInfo()
        {
            // No arguments gives 4, install without Visual Studio 9.0 gives 2, install without
            // -Dinstalldir gives 1 and writes no INSTALLDIR, and uninstall with nothing installed
            // gives 3.
            Assert.Equal(4, new Host().Run());
            Assert.Equal(2, new Host().Run("/commontoolinstall", "-Dinstalldir=/opt/tools"));
            var host = JobTests.WithVS9();
            Assert.Equal(1, host.Run("/commontoolinstall"));
            Assert.Null(host.Get(JobTests.CommonTools, "INSTALLDIR"));
            Assert.Equal(3, JobTests.WithVS9().Run("/commontooluninstall"));
        }

        [Fact]
        public void VSAI2008HelpInstallFailsOnAMissingPackage()
        {
            var host = new Host();
            host.Set(JobTests.CommonTools, "INSTALLDIR", host.InstallDir);
            // No msi folder or packages exist, so the job exits with 16.
            Assert.Equal(16, host.Run("/vsai2008helpinstall"));
        }

        [Fact]
        public void DB2ResourceFailsForUnknownIdsAndFallsBackToASiblingOrEnglish()
        {
            string root = JobTests.MessageRoot(new Host().Root, "en_US", "<M>english</M>");
            JobTests.MessageRoot(root, "ja_JP", "<M>japanese</M>");
            // No ja folder exists, so "ja" resolves to the ja_JP sibling.
            Assert.Equal("japanese", new DB2Resource(new CultureInfo("ja"), null, root).GetString("M"));
            var german = new DB2Resource(new CultureInfo("de-DE"), null, root);
            // German has no folder or sibling, so lookup falls back to en_US.
            Assert.Equal("english", german.GetString("M"));
            // An unknown id throws a plain Exception whose message begins with an SQL message
            // code.
            Assert.StartsWith("SQL10007N", Assert.Throws<Exception>(() => german.GetString("X")).Message);
        }

        [Fact]
        public void CreateValuePairReadsDwordsTheDefaultValueAndQuotes()
        {
            string path = TestKeys + @"\" + Guid.NewGuid().ToString("N");
            RegistryKey key = Registry.createKey(path);
            // The surrounding quotes on the name and the value are removed.
            Registry.createValuePair(key, "\"Name\"", "\"a=b\"");
            // "@" names the key's default value, which is read back under the empty name.
            Registry.createValuePair(key, "@", "\"default\"");
            // The hex after DWORD: is stored as a DWord; 0xffffffff read back as a 32-bit int is
            // -1.
            Registry.createValuePair(key, "Count", "DWORD:ffffffff");
            Assert.Equal("a=b", key.GetValue("Name"));
            Assert.Equal("default", key.GetValue(""));
            Assert.Equal(-1, key.GetValue("Count"));
            Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Count"));
            key.Close();
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\CommonToolRegTests");
        }

        [Fact]
        public void DeleteKeyRemovesEmptyKeysUpToOneThatHoldsValues()
        {
            string path = TestKeys + @"\" + Guid.NewGuid().ToString("N");
            RegistryKey key = Registry.createKey(path);
            key.SetValue("Keep", "1");
            key.Close();
            Registry.createKey(path + @"\A\B").Close();
            // B is removed, then A because it is now empty, and removal stops at path because it
            // holds Keep.
            Registry.deleteKey(path + @"\A\B");
            Assert.Null(Registry.openKey(path + @"\A"));
            key = Registry.openKey(path);
            Assert.Equal(new[] { "Keep" }, key.GetValueNames());
            key.Close();
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\CommonToolRegTests");
        }

        [Fact]
        public void MessageFilterRetriesEachBusyCallThirtyTimes()
        {
            IMessageFilter filter = new MessageFilter();
            // In COM, reject type 1 is SERVERCALL_REJECTED; uint.MaxValue tells COM to cancel the
            // call.
            Assert.Equal(uint.MaxValue, filter.RetryRejectedCall(IntPtr.Zero, 0, 1));
            // Type 2 is SERVERCALL_RETRYLATER; at 0 to 2900 ms elapsed, in steps of 100, that is
            // thirty calls, each asking for a retry after 100 ms.
            for (uint ticks = 0; ticks < 3000; ticks += 100)
                Assert.Equal(100u, filter.RetryRejectedCall(IntPtr.Zero, ticks, 2));
            // At 3000 ms elapsed the call is cancelled.
            Assert.Equal(uint.MaxValue, filter.RetryRejectedCall(IntPtr.Zero, 3000, 2));
            // A call with a small elapsed time is retried again after the earlier cancel.
            Assert.Equal(100u, filter.RetryRejectedCall(IntPtr.Zero, 5, 2));
        }
    }
}
