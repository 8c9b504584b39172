/*
 * Launches the built CommonToolReg.exe under Mono in a sandbox of its own and reads back the
 * registry state it leaves. Every path sits beneath a fresh temporary Root: a file-backed
 * HKEY_LOCAL_MACHINE under reg, an APPDATA folder and an install folder. WithProvider, when
 * called, must come before Run, because Run only adds the provider's config settings once
 * configDir is set. Set, Get and Exists read and write that registry's values.xml files directly,
 * so a test can seed keys before a run and check them afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CommonToolReg.Tests
{
    /// <summary>
    /// Runs the built CommonToolReg.exe under Mono as the installer would, with a registry
    /// (HKEY_LOCAL_MACHINE as Mono keeps it in files) and an APPDATA folder of its own.
    /// </summary>
    sealed class Host
    {
        public static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Static initializers run in textual order, so Output is already set when FindStubs
        /// receives it.
        /// </summary>
        public static readonly string Stubs = FindStubs(Output);

        /// <summary>
        /// A new GUID per host keeps parallel tests apart; every other path is built beneath this
        /// folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "commontoolreg-" + Guid.NewGuid().ToString("N"));
        public string AppData { get { return Path.Combine(Root, "app"); } }
        public string InstallDir { get { return Path.Combine(Root, "inst"); } }
        /// <summary>
        /// Stays null unless WithProvider runs, and Run leaves out the provider environment while
        /// it is null.
        /// </summary>
        private string configDir;

        public Host()
        {
            Directory.CreateDirectory(AppData);
            Directory.CreateDirectory(InstallDir);
        }

        /// <summary>Registers the stand-in provider in a machine.config of this host's own.</summary>
        public Host WithProvider()
        {
            configDir = Path.Combine(Root, "cfg");
            // Waits for the script so that the config folder is complete before any Run reads it.
            using (var p = Process.Start("bash", "\"" + Path.Combine(Stubs, "provider-config") + "\" \"" + configDir + "\""))
                p.WaitForExit();
            return this;
        }

        public int Run(params string[] args)
        {
            // Puts the exe path first, wraps every argument in double quotes and joins them with
            // spaces.
            var info = new ProcessStartInfo("mono", string.Join(" ",
                new[] { Path.Combine(Output, "CommonToolReg.exe") }.Concat(args).Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            // Matches the layout KeyDir reads, Root/reg/LocalMachine/....
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "reg");
            info.EnvironmentVariables["APPDATA"] = AppData;
            info.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            // Stubs comes first, so a command such as msiexec resolves to the script there before
            // any system copy.
            info.EnvironmentVariables["PATH"] = Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            if (configDir != null)
            {
                info.EnvironmentVariables["MONO_CFG_DIR"] = configDir;
                // MONO_PATH is Mono's assembly search path, pointed here at the test output
                // folder.
                info.EnvironmentVariables["MONO_PATH"] = Output;
            }
            using (var p = Process.Start(info))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>The folder of a key under HKEY_LOCAL_MACHINE, e.g. @"SOFTWARE\IBM\CommonTools".</summary>
        private string KeyDir(string key)
        {
            // Each segment is lowercased, e.g. @"SOFTWARE\IBM\CommonTools" becomes
            // Root/reg/LocalMachine/software/ibm/commontools.
            return Path.Combine(new[] { Root, "reg", "LocalMachine" }.Concat(key.ToLowerInvariant().Split('\\')).ToArray());
        }

        public void Set(string key, string name, string value)
        {
            string file = Path.Combine(KeyDir(key), "values.xml");
            Directory.CreateDirectory(KeyDir(key));
            var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            // Appends without checking for an existing name, so setting a name twice leaves two
            // entries and Get returns the first.
            doc.Root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value));
            doc.Save(file);
        }

        public string Get(string key, string name)
        {
            string file = Path.Combine(KeyDir(key), "values.xml");
            // A key or file that was never written reads as null rather than throwing.
            if (!File.Exists(file))
                return null;
            return XDocument.Load(file).Root.Elements("value")
                .Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
        }

        public bool Exists(string key)
        {
            // Checks only the folder, so a key with subkeys but no values still counts as present.
            return Directory.Exists(KeyDir(key));
        }

        private static string FindStubs(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "stubs", "msiexec")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "stubs");
        }
    }
}
