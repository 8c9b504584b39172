/*
 * Checks each command-line job of the built program end to end through Host, along with two
 * message classes called in-process. Job tests mostly start from WithVS9, which seeds the Visual
 * Studio 9.0 InstallDir, and add WithProvider when the job needs the data provider registered.
 * They assert the process exit code, then the registry values or files that the job, or the
 * scripts in Stubs it calls, leave behind. MessageRoot builds message folders that DB2Resource
 * reads.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CommonToolsRegistryComponent;
using Xunit;

namespace CommonToolReg.Tests
{
    /// <summary>One test a job, each through the built program or the public message classes.</summary>
    public class JobTests
    {
        internal const string CommonTools = @"SOFTWARE\IBM\CommonTools";
        internal const string VS9 = @"SOFTWARE\Microsoft\VisualStudio\9.0";
        /// <summary>
        /// Key paths that the install jobs write beneath and the uninstall job removes.
        /// </summary>
        const string AddIn = VS9 + @"\DataProviders\{39B21764-295F-4DA0-88AF-41EF43E72AFB}";
        const string DB2Entries = AddIn + @"\Providers\IBM.Data.DB2";
        const string HelpLibManagerKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\D425E3B021945254087D395DE91B4977";

        internal static Host WithVS9()
        {
            var host = new Host();
            // The trailing backslash is deliberate: install expects VSInstallDir without it, and
            // uninstall must leave it as given.
            host.Set(VS9, "InstallDir", @"C:\VS9\Common7\IDE\");
            return host;
        }

        internal static string MessageRoot(string root, string culture, string entries)
        {
            Directory.CreateDirectory(Path.Combine(root, "msg", culture));
            // The folder uses the underscore form such as en_US, while callers pass DB2Resource a
            // CultureInfo such as en-US.
            File.WriteAllText(Path.Combine(root, "msg", culture, "db2vsnls.xml"), "<NLS_STRINGS>" + entries + "</NLS_STRINGS>");
            return root;
        }

        [Fact]
        public void CommonToolInstallWritesItsEntriesAndTheProvidersThenStopsAtTheToolbox()
        {
            var host = WithVS9().WithProvider();
            // Exit code 1: the registry work is done, and the toolbox step finds no COM here.
            Assert.Equal(1, host.Run("/commontoolinstall", "-Dinstalldir=" + host.InstallDir));
            Assert.Equal(host.InstallDir, host.Get(CommonTools, "INSTALLDIR"));
            Assert.Equal("9.7.4.4", host.Get(CommonTools, "VERSION"));
            Assert.Equal(host.InstallDir, host.Get(AddIn, "InstallDir"));
            Assert.Equal("file://" + host.InstallDir + "/help", host.Get(AddIn, "HelpURL"));
            Assert.Equal(@"C:\VS9\Common7\IDE", host.Get(AddIn, "VSInstallDir"));
            Assert.True(host.Exists(AddIn + @"\SupportedObjects"));
            Assert.Equal("IBM.Data.DB2", host.Get(DB2Entries, "InvariantName"));

            // Same job under /quiet without the provider: VERSION is still written, but no IBM
            // folder appears under APPDATA.
            var quiet = WithVS9();
            Assert.Equal(1, quiet.Run("/quiet", "/commontoolinstall", "-Dinstalldir=" + quiet.InstallDir));
            Assert.Equal("9.7.4.4", quiet.Get(CommonTools, "VERSION"));
            Assert.False(Directory.Exists(Path.Combine(quiet.AppData, "IBM")));
        }

        [Fact]
        public void ProviderInstallWritesTheProviderEntries()
        {
            var host = WithVS9().WithProvider();
            // Provider install reads INSTALLDIR from the CommonTools key, so the test seeds it
            // instead of running the full install.
            host.Set(CommonTools, "INSTALLDIR", host.InstallDir);
            Assert.Equal(0, host.Run("/providerinstall"));
            Assert.Equal("IBM.Data.DB2", host.Get(DB2Entries, "InvariantName"));
        }

        [Fact]
        public void CommonToolUninstallRemovesEveryKeyTheInstallWrote()
        {
            var host = WithVS9().WithProvider();
            // The install's own exit code is not checked here; only the uninstall result matters.
            host.Run("/commontoolinstall", "-Dinstalldir=" + host.InstallDir);
            Assert.Equal(1, host.Run("/commontooluninstall"));
            // The whole DataProviders tree is gone, while the InstallDir value the test seeded
            // under VS9 is unchanged.
            Assert.False(host.Exists(VS9 + @"\DataProviders"));
            Assert.Equal(@"C:\VS9\Common7\IDE\", host.Get(VS9, "InstallDir"));
        }

        [Fact]
        public void CheckProviderAnswersWhetherTheProviderIsInstalled()
        {
            Assert.Equal(10, new Host().Run("/checkprovider"));
            // The same job returns 10 without a registered provider and 9 with one.
            Assert.Equal(9, new Host().WithProvider().Run("/checkprovider"));
        }

        [Fact]
        public void CheckIfVS2010InstalledAnswersFromItsInstallDir()
        {
            var host = new Host();
            Assert.Equal(15, host.Run("/checkifvs2010installed"));
            host.Set(@"SOFTWARE\Microsoft\VisualStudio\10.0", "InstallDir", @"C:\VS10\");
            // Returns 15 while the Visual Studio 10.0 InstallDir is absent and 14 once it is set.
            Assert.Equal(14, host.Run("/checkifvs2010installed"));
        }

        [Fact]
        public void VSAI2008HelpInstallHandsTheThreePackagesToMsiexec()
        {
            var host = new Host();
            host.Set(CommonTools, "INSTALLDIR", host.InstallDir);
            Directory.CreateDirectory(Path.Combine(host.InstallDir, "msi"));
            var packages = new[] { "IBMVSHelp.msi", "DB2DPHelp.msi", "IDSDPHelp.msi" }
                .Select(name => Path.Combine(host.InstallDir, "msi", name)).ToArray();
            foreach (var package in packages)
                File.WriteAllText(package, "");
            Assert.Equal(0, host.Run("/vsai2008helpinstall"));
            // The msiexec on PATH from Stubs records each package path under APPDATA; the order
            // must match the array above.
            Assert.Equal(packages, File.ReadAllLines(Path.Combine(host.AppData, "msiexec.installed")));
        }

        [Fact]
        public void VSAI2010HelpInstallReplacesTheHelpThroughTheHelpLibraryManager()
        {
            var host = new Host();
            host.Set(CommonTools, "INSTALLDIR", host.InstallDir);
            // Points the Help Library Manager component value at the script in Stubs.
            host.Set(HelpLibManagerKey, "7B25BB75B7B63F13984FE48EEFC5FED6", Path.Combine(Host.Stubs, "HelpLibManager"));
            string media = Path.Combine(host.InstallDir, "cab", "en-US", "helpcontentsetup.msha");
            Directory.CreateDirectory(Path.GetDirectoryName(media));
            File.WriteAllText(media, "");
            Assert.Equal(0, host.Run("/vsai2010helpinstall"));
            // Running twice and still finding one line shows that the second run replaces the help
            // rather than adding to it.
            Assert.Equal(0, host.Run("/vsai2010helpinstall"));
            Assert.Equal(new[] { "en-US " + media },
                File.ReadAllLines(Path.Combine(host.AppData, "Microsoft", "HelpLibrary", "installed.txt")));
        }

        [Fact]
        public void CheckProviderErrorMessageTakesProgramsArgumentsInOrder()
        {
            // Message files are read from the test output folder; both arguments must land in
            // their placeholders in order.
            CNLS.SetLocaleFileLocation(Host.Output);
            Assert.Equal("To install IBM Database Add-Ins for Visual Studio 2005,2008, you must have one of the "
                + "following 2.0 providers installed: IBM Data Server Provider for .NET.",
                CNLS.loadString("VSAI_INSTALL_NO_PROVIDER_GEN", new[] { "2005,2008", "2.0" }));
        }

        [Fact]
        public void DB2ResourceFillsPlaceholdersAndEnumeratesEntriesWithoutComments()
        {
            // One placeholder swap and one XML comment test substitution and enumeration together.
            string root = MessageRoot(new Host().Root, "en_US", "<A>%2 before %1</A><!-- note --><B> b </B>");
            var resource = new DB2Resource(new CultureInfo("en-US"), null, root);
            // %1 takes "x" and %2 takes "y", so "%2 before %1" becomes "y before x".
            Assert.Equal("y before x", resource.GetString("A", new[] { "x", "y" }));
            var entries = new List<object>();
            foreach (object entry in resource)
                entries.Add(entry);
            // Enumeration yields "id: text" with the raw placeholders kept, whitespace trimmed and
            // the comment skipped.
            Assert.Equal(new object[] { "A: %2 before %1", "B: b" }, entries);
        }
    }
}
