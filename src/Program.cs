/*
 * Command-line tool that adds and removes registry entries that hook an installed tool set into
 * Visual Studio 8.0 and 9.0, registers and unregisters toolbox items through DTE, checks for a
 * data provider and its version, and installs help content. Main first scans for /quiet and opens
 * a timestamped log, then parseArgs picks one mode and fills shared static fields such as
 * installDir, installDirURL and the Visual Studio install folders. A switch in Main then runs that
 * mode's steps and turns the outcome into an integer exit code. Registry entries come from
 * .reg-style text resources: createRegistryEntries replaces ${...} placeholders from the shared
 * fields before turning each line into a key or a value, and removeRegistryEntries walks the same
 * text to delete them. All state is static, so call order matters: parseArgs clears installDir
 * after reading the registry, and installHelp2010 relies on the locale that uninstallHelp2010 sets
 * just before it.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml;
using System.IO;

namespace CommonToolsRegistryComponent
{
    class Program
    {
        /// <summary>
        /// Visual Studio 8.0 install folder as read by getInstallInfoFromRegistry, trimmed and
        /// without a trailing backslash; it stays empty when the registry has no value, and
        /// createRegistryEntries then skips version 8.0.
        /// </summary>
        private static String VS80InstallDir = "";
        /// <summary>
        /// Visual Studio 9.0 install folder, normalized the same way; empty means
        /// installRegistryEntries writes nothing for 9.0.
        /// </summary>
        private static String VS90InstallDir = "";
        private static String VS10InstallDir = "";
        
        /// <summary>
        /// Tool install folder, substituted for ${INSTALLDIR}. It is read from the registry and
        /// then reset to null by parseArgs. Depending on the mode, it is refilled from a
        /// -Dinstalldir= argument, refilled by a second registry read, or left null.
        /// </summary>
        public static String installDir;
        private static String installDirURL;
        /// <summary>
        /// Set once by parseArgs from the first mode switch it accepts; every later mode switch is
        /// ignored because each branch requires NONE.
        /// </summary>
        private static ProgramMode mode = ProgramMode.NONE;
        /// <summary>
        /// Shared by both help installers. installHelp2008 overwrites it with a file suffix such as
        /// "_DE" or "", while uninstallHelp2010 stores a full tag such as "de-DE" that
        /// installHelp2010 then reads.
        /// </summary>
        private static String locale = "en-US";
        /// <summary>
        /// Set only as a side effect of getLocale and getLocaleForChineseLang, and passed as the
        /// /mediaBookList name when 2010 help is uninstalled.
        /// </summary>
        private static String helpLibName = "English Help Library";

        /// <summary>
        /// File version of this assembly, or an empty string when the attribute is absent;
        /// installRegistryEntries stores it as the VERSION value.
        /// </summary>
        private static String commonToolRegFileVersion = (Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(),
            typeof(System.Reflection.AssemblyFileVersionAttribute)) as System.Reflection.AssemblyFileVersionAttribute)?.Version ?? String.Empty;
        
        /// <summary>
        /// Stays null when logging is quiet or the file could not be opened; every write helper
        /// checks for null, so logging then simply stops instead of failing.
        /// </summary>
        static StreamWriter log;

		private enum LoggingMode { quiet, verbose }
        /// <summary>
        /// Defaults to verbose; Main switches it to quiet before openLog runs when /quiet appears
        /// anywhere in the arguments.
        /// </summary>
        private static LoggingMode loggingMode = LoggingMode.verbose;

		//DTE ProgIds supported for toolbox registration
        static string[] DTEProgIDs = { "VisualStudio.DTE.8.0", "VisualStudio.DTE.9.0", "VisualStudio.DTE.10.0" };

        /// <summary>
        /// Exit codes returned by Main. Only VSIS_PGM_OK is 0, and the check modes report a
        /// successful result through nonzero codes (9, 14, 15).
        /// </summary>
        private const int VSIS_PGM_OK = 0;
        private const int VSIS_PGM_EC_UNKNOWN_ERR = 1;
        /// <summary>
        /// Shares the value 1 with VSIS_PGM_EC_UNKNOWN_ERR, so exit code 1 covers both a missing
        /// -Dinstalldir value and an exception caught in Main.
        /// </summary>
        private const int VSIS_PGM_EC_MISSING_INSTALLDIR = 1;
        private const int VSIS_PGM_EC_PARSE_ARG_ERR = 2;
        private const int VSIS_PGM_EC_CANT_RETRIEVE_INFOS = 3;
        private const int VSIS_PGM_EC_INVALID_ARGUMENTS = 4;
        private const int VSIS_PGM_EC_NO_MODE = 5;
        private const int VSIS_PGM_EC_INSTALL_REG_ERR = 6;
        private const int VSIS_PGM_EC_DETECT_AND_INSTALL_PROVIDER_ERR = 7;
        private const int VSIS_PGM_EC_UNINSTALL_REG_ERR = 8;
        private const int VSIS_PGM_EC_PROVIDER_VERSION_CHECK_OK = 9;
        private const int VSIS_PGM_EC_MISSING_PROVIDER = 10;
        private const int VSIS_PGM_EC_PROVIDER_VERSION_CHECK_FAIL = 11;
        private const int VSIS_PGM_EC_INSTALL_VSAI2010_HELP_FAIL = 12;
        private const int VSIS_PGM_EC_VS2010_IS_INSTALLED = 14;
        private const int VSIS_PGM_EC_VS2010_IS_NOT_INSTALLED = 15;
        private const int VSIS_PGM_EC_INSTALL_VSAI2008_HELP_FAIL = 16;

        public static String getAppDataLocation()
        {
            String loc = System.Environment.GetEnvironmentVariable("APPDATA");

            if ((loc == null) || (loc.Length == 0))
            {
                loc = System.Environment.GetEnvironmentVariable("USERPROFILE");

                if ((loc == null) || (loc.Length == 0))
                {
                    loc = System.Environment.GetEnvironmentVariable("SystemDrive");

                    if ((loc != null) && (loc.Length > 0))
                    {
                        loc = loc + "\\Documents and Settings\\" + System.Environment.UserName + "\\Application Data";
                    }
                }
                else
                {
                    loc = loc + "\\Application Data";
                }
            }

            return loc;
        }

        /// <summary>
        /// Opens the log only in verbose mode and only once, since log is checked for null first.
        /// Any exception is swallowed, which leaves log null, so the run carries on without a log.
        /// </summary>
        private static void openLog()
        {
            try
            {
                if (log == null && loggingMode == LoggingMode.verbose)
                {
                    // get %APPDATA% location
                    String loc = getAppDataLocation();

                    // An empty (not null) location still passes this test, and Path.Combine then
                    // yields a folder relative to the working directory.
                    if (loc != null)
                    {
                        loc = Path.Combine(loc, "IBM");
                        loc = Path.Combine(loc, "vsnet2005");
                        Directory.CreateDirectory(loc);

                        // One file per second of start time; runs in the same second append to
                        // one file.
                        loc = Path.Combine(loc, "CommonToolReg_" + System.DateTime.Now.ToString("yyMMddHHmmss") + ".log");

                        // AppendText creates the file or appends to it, so the blank lines and
                        // dashes separate runs that landed in the same file.
                        log = File.AppendText(loc);
                        
                        writeLineLog(""); writeLineLog(""); writeLineLog("-------------------------------------------------------------------------------");

                        System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                        object[] objAttributes = executingAssembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
                        if (objAttributes != null && objAttributes.Length > 0)
                        {
                            System.Reflection.AssemblyFileVersionAttribute objFileVersion = objAttributes[0] as System.Reflection.AssemblyFileVersionAttribute;
                            // Reassigns the field from the same attribute its initializer already
                            // read.
                            commonToolRegFileVersion = objFileVersion.Version;
                            writeLineLog("CommonToolReg.exe version: " + objFileVersion.Version);
                        }

                        writeLineLog("CommonToolReg starting at " + System.DateTime.Now.ToString());

                        writeLineLog("Command-line arguments:");
                        // GetCommandLineArgs, unlike Main's args, includes the executable path as
                        // its first element.
                        String[] args = System.Environment.GetCommandLineArgs();
                        foreach (String arg in args)
                        {
                            writeLineLog("\t" + arg);
                        }
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the finish line, then disposes the writer and sets it to null, so a second call
        /// does nothing and later writes are dropped. Main calls it from finally, so it runs on
        /// every return path.
        /// </summary>
        private static void closeLog()
        {
            try
            {
                if (log != null)
                {
                    writeLineLog("CommonToolReg.exe finished at " + System.DateTime.Now.ToString());
                    log.Close();
                    log.Dispose();
                    log = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes without a newline; getLocale uses this to put several fields on one log line. The
        /// flush after each write keeps the file current if the process ends abruptly.
        /// </summary>
        internal static void writeLog(String content)
        {
            try
            {
                if (log != null)
                {
                    log.Write(content);
                    log.Flush();
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Line-based counterpart of writeLog, flushed after each line for the same reason.
        /// </summary>
        internal static void writeLineLog(String content)
        {
            try
            {
                if (log != null)
                {
                    log.WriteLine(content);
                    log.Flush();
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads INSTALLDIR and the Visual Studio 8.0 and 9.0 InstallDir values. Registry.GetValue
        /// returns null when the key is missing and the "" default when only the value is missing;
        /// both are normalized to "". It returns true only when INSTALLDIR is nonempty, so missing
        /// Visual Studio folders do not count as failure. A non-string value fails the cast and
        /// returns false through the catch.
        /// </summary>
        static bool getInstallInfoFromRegistry()
        {
            try
            {
                writeLineLog("");
                writeLineLog("getting install info from registry");

                // 1. get installdir from
                // HKLM\SOFTWARE\IBM\CommonTools, INSTALLDIR
                installDir = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", "INSTALLDIR", string.Empty);

                if (installDir == null)
                {
                    installDir = "";
                }
                // Trimming before the strip makes "C:\Tools\ " end up as "C:\Tools"; only one
                // trailing backslash is removed.
                installDir = installDir.Trim();
                
                writeLineLog("installdir=" + installDir);

                // strip of trailing '\'
                if (installDir.EndsWith(@"\"))
                {
                    installDir = installDir.Substring(0, installDir.Length - 1);
                }

                installDirURL = "file://" + installDir.Replace('\\', '/');

                writeLineLog("installDirURL=" + installDirURL);

                // 2. get vs80 installdir from
                // HKLM\SOFTWARE\Microsoft\VisualStudio\8.0 InstallDir
                VS80InstallDir = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\8.0", "InstallDir", string.Empty);

                if (VS80InstallDir == null)
                {
                    VS80InstallDir = "";
                }
                VS80InstallDir = VS80InstallDir.Trim();
                
                // strip of trailing '\'
                if (VS80InstallDir.EndsWith(@"\"))
                {
                    VS80InstallDir = VS80InstallDir.Substring(0, VS80InstallDir.Length - 1);
                }

                writeLineLog("VS80Installdir=" + VS80InstallDir);

                // 3. get vs90 installdir from
                // HKLM\SOFTWARE\Microsoft\VisualStudio\9.0 InstallDir
                VS90InstallDir = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\9.0", "InstallDir", string.Empty);

                if (VS90InstallDir == null)
                {
                    VS90InstallDir = "";
                }
                VS90InstallDir = VS90InstallDir.Trim();
                
                // strip of trailing '\'
                if (VS90InstallDir.EndsWith(@"\"))
                {
                    VS90InstallDir = VS90InstallDir.Substring(0, VS90InstallDir.Length - 1);
                }

                writeLineLog("VS90InstallDir=" + VS90InstallDir);
                
                // installDir is the only thing we absolutely need
                if (installDir.Equals(""))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                writeLineLog(ex.Message);
                Console.Error.WriteLine(ex.Message);
                return false;
            }

            writeLineLog("finished getting install info from registry");
            return true;
        }

        /// <summary>
        /// Returns an exit code, with VSIS_PGM_OK on success. /quiet and /verbose are accepted
        /// anywhere. Of the mode switches, only the first is honored, and several branches break
        /// out of the loop, so arguments after them are never examined.
        /// </summary>
        static int parseArgs(String[] args)
        {
            // The result is ignored; the call is made to fill the Visual Studio folders that the
            // install and repair branches test below.
            getInstallInfoFromRegistry();
            
            // Cleared so that /commontoolinstall and /checkprovidererror can only take the folder
            // from -Dinstalldir, while /providerinstall and /commontooluninstall restore it from
            // the registry; every other mode leaves both fields null.
            installDir = null;
            installDirURL = null;

            foreach (String arg in args)
            {
                // for selfreg: install CommonTools registry entries and provider entry
                if (arg.ToLower().Equals(@"/commontoolinstall") && mode == ProgramMode.NONE)
                {
                    dummyFunction(true);
                    // At least one Visual Studio folder is required, otherwise the exit code is 2.
                    if (VS80InstallDir.Equals(String.Empty)
                        && VS90InstallDir.Equals(String.Empty)
                        && VS10InstallDir.Equals(String.Empty))
                    {
                        //cannot find VS2005 or VS2008 anyway
                        return VSIS_PGM_EC_PARSE_ARG_ERR;
                    }
                    mode = ProgramMode.CT_INSTALL;
                    // Rescans every argument, including those before the switch, so the last
                    // matching -D argument wins.
                    foreach (String arg2 in args)
                    {
                        if (arg2.StartsWith("-D"))
                        {
                            // "-DInstallDir=C:\Tools" splits into ["InstallDir", "C:\Tools"], and
                            // the name is compared in lower case, although the "-D" prefix test is
                            // case sensitive. "-Dinstalldir=" yields one part, which gives an
                            // empty folder and exit code 1. A value that contains "=" or "-D"
                            // keeps only the text before it.
                            String[] parts = arg2.Split(new String[] {"-D", "="},
                                                       StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length > 0
                                && parts[0].ToLower().Equals("installdir"))
                            {
                                installDir = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                                installDirURL = "file://" + installDir.Replace('\\', '/');
                            }
                        }
                    }
                    // Trims in place; a nonempty folder breaks the outer loop, so no later
                    // argument is examined.
                    if (installDir != null && !(installDir = installDir.Trim()).Equals(""))
                    {
                        break;
                    }
                    else
                    {
                        return VSIS_PGM_EC_MISSING_INSTALLDIR;
                    }
                }
                // for windows COTS uninstall: install activity, repair provider entry
                else if (arg.ToLower().Equals(@"/providerinstall") && mode == ProgramMode.NONE)
                {
                    // Trims the folders in place as a side effect; any one nonempty folder enables
                    // repair.
                    if (!(VS80InstallDir = VS80InstallDir.Trim()).Equals("")
                        || !(VS90InstallDir = VS90InstallDir.Trim()).Equals("")
                        || !(VS10InstallDir = VS10InstallDir.Trim()).Equals(""))
                    {
                        mode = ProgramMode.REPAIR;
                        // The second read restores installDir and installDirURL cleared above and
                        // returns exit code 2 when INSTALLDIR is absent. There is no break, so
                        // later /quiet or /verbose arguments are still handled while further mode
                        // switches are skipped.
                        if (!getInstallInfoFromRegistry())
                        {
                            return VSIS_PGM_EC_PARSE_ARG_ERR;
                        }
                    }
                    else
                    {
                        return VSIS_PGM_EC_PARSE_ARG_ERR;
                    }
                }
                else if (arg.ToLower().Equals(@"/commontooluninstall") && mode == ProgramMode.NONE)
                {
                    dummyFunction(false);
                    mode = ProgramMode.CT_UNINSTALL;
                    // Same second registry read, with exit code 3 when INSTALLDIR is absent.
                    if (!getInstallInfoFromRegistry())
                    {
                        return VSIS_PGM_EC_CANT_RETRIEVE_INFOS;
                    }
                }
                else if (arg.ToLower().Equals(@"/checkprovider") && mode == ProgramMode.NONE)
                {
                    // These modes need no folder and break at once.
                    mode = ProgramMode.CHECK_PROVIDER;
                    break;
                }
                else if (arg.ToLower().Equals(@"/checkifvs2010installed") && mode == ProgramMode.NONE)
                {
                    mode = ProgramMode.CHECK_VS2010INSTALLED;
                    break;
                }
                else if (arg.ToLower().Equals(@"/vsai2008helpinstall") && mode == ProgramMode.NONE)
                {
                    mode = ProgramMode.VSAI2008HELP_INSTALL;
                    break;
                }
                else if (arg.ToLower().Equals(@"/vsai2010helpinstall") && mode == ProgramMode.NONE)
                {
                    mode = ProgramMode.VSAI2010HELP_INSTALL;
                    break;
                }
                else if (arg.ToLower().Equals(@"/checkprovidererror") && mode == ProgramMode.NONE)
                {
                    mode = ProgramMode.CHECKPROVIDER_ERROR;
                    // Same -D parsing as /commontoolinstall, but without the Visual Studio folder
                    // check.
                    foreach (String arg2 in args)
                    {
                        if (arg2.StartsWith("-D"))
                        {
                            String[] parts = arg2.Split(new String[] {"-D", "="},
                                                       StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length > 0
                                && parts[0].ToLower().Equals("installdir"))
                            {
                                installDir = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                                installDirURL = "file://" + installDir.Replace('\\', '/');
                            }
                        }
                    }
                    if (installDir != null && !(installDir = installDir.Trim()).Equals(""))
                    {
                        break;
                    }
                    else
                    {
                        return VSIS_PGM_EC_MISSING_INSTALLDIR;
                    }
                }
                else if (arg.ToLower().Equals(@"/quiet"))
                {
                    loggingMode = LoggingMode.quiet;
                    continue;
                }
                else if (arg.ToLower().Equals(@"/verbose"))
                {
                    loggingMode = LoggingMode.verbose;
                    continue;
                }
            }
            
            // Reached with NONE when no mode switch was found.
            if (mode == ProgramMode.NONE)
            {
                // No mode switch was seen among the arguments, so the exit code is 4.
                return VSIS_PGM_EC_INVALID_ARGUMENTS;
            }

            return VSIS_PGM_OK;     // success
        }

        private static void dummyFunction(bool isInstall) { }

        /// <summary>
        /// Writes INSTALLDIR and VERSION under the CommonTools key, then applies the named resource
        /// text once for each Visual Studio folder found. ResourceManager.GetString returns null
        /// for an unknown name, so Split then throws and lands in the catch. On any exception it
        /// removes the CommonTools_reg entries, whatever resourceFile was, and returns false.
        /// </summary>
        static bool installRegistryEntries(String resourceFile)
        {
            try
            {
                writeLineLog("");
                writeLineLog("installing registry entries");

                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", "INSTALLDIR", installDir);
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", "VERSION", commonToolRegFileVersion, RegistryValueKind.String);

                String regFile = Resources.ResourceManager.GetString(resourceFile);
                // Splitting on '\n' leaves '\r' at the end of CRLF lines; the Trim in
                // createRegistryEntries removes it.
                String[] lines = regFile.Split('\n');
                
                // Only 8.0 and 9.0 are written here; VS10InstallDir is not consulted.
                if (VS80InstallDir != null && !VS80InstallDir.Equals(String.Empty))
                {
                    if (!createRegistryEntries(lines, VS80InstallDir, "8.0"))
                    {
                        return false;
                    }
                }

                if (VS90InstallDir != null && !VS90InstallDir.Equals(String.Empty))
                {
                    if (!createRegistryEntries(lines, VS90InstallDir, "9.0"))
                    {
                        return false;
                    }
                }

                writeLineLog("finished installing registry entries");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                uninstallRegistryEntries("CommonTools_reg");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each line of the resource text is either a "[key path]" header, which closes the
        /// previous key and creates this one, or a name=value line written under the most recent
        /// key. Blank lines are skipped. Exceptions are not caught here and propagate to
        /// installRegistryEntries, whose catch performs the cleanup.
        /// </summary>
        static bool createRegistryEntries(String[] lines, String VSInstallDir, String VSVersion)
        {
            writeLineLog("");
            writeLineLog("creating registry entries for Visual Studio version " + VSVersion);

            RegistryKey key = null;

            foreach (String line in lines)
            {
                // get rid of leading and trailing spaces
                String pline = line.Trim();

                if (!pline.Equals(String.Empty))
                {
                    // Placeholders are replaced first and the text is unescaped afterwards: a
                    // doubled backslash becomes one, and \" becomes ". For example,
                    // "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\VisualStudio\\${VSVERSION}]" with
                    // "9.0" becomes "[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\9.0]".
                    pline = pline.Replace("${INSTALLDIRURL}", installDirURL);
                    pline = pline.Replace("${INSTALLDIR}", installDir);
                    pline = pline.Replace("${VSINSTALLDIR}", VSInstallDir);
                    pline = pline.Replace("${VSVERSION}", VSVersion);
                    pline = pline.Replace("\\\\", "\\");
                    pline = pline.Replace("\\\"", "\"");

                    if (pline.Trim().StartsWith("["))
                    {
                        // create key
                        String keyS = pline.Substring(1, pline.Length - 2);

                        if (key != null)
                            key.Close();

                        writeLineLog("");
                        writeLineLog("creating key " + keyS);
                        // The unqualified Registry here resolves to a type in this namespace,
                        // since Microsoft.Win32.Registry has no createKey; the fully qualified
                        // calls elsewhere use the system class.
                        key = Registry.createKey(keyS);

                    }
                    else
                    {
                        // create value pair
                        int indexOfEqual = pline.IndexOf('=');
                        // Splits at the first '=' only, so an '=' inside the value stays in the
                        // value. For example, the text "Path"="C:\\Tools" gives the name Path once
                        // its quotes are stripped and the value "C:\Tools" with its quotes kept. A
                        // value line before any header passes a null key.
                        String nameS = pline.Substring(0, indexOfEqual);

                        //take off " " in value names
                        if (nameS.StartsWith("\"")) nameS = nameS.Substring(1, nameS.Length - 2);
                        String valueS = pline.Substring(indexOfEqual + 1);
                        
                        writeLineLog("creating registry value " + pline);
                        Registry.createValuePair(key, nameS, valueS);
                    }
                }
            }

            if (key != null)
                key.Close();

            writeLineLog("finished creating registry entries for Visual Studio version " + VSVersion);

            return true;
        }

        /// <summary>
        /// Runs the removal for both 8.0 and 9.0, regardless of which Visual Studio versions are
        /// installed. The second pass runs even when the first reports errors, and the result is
        /// false if either pass failed.
        /// </summary>
        static bool uninstallRegistryEntries(String resourceFile)
        {
            writeLineLog("");
            writeLineLog("uninstalling registry entries from file " + resourceFile);

            bool returnValue = true;
            String regFile = Resources.ResourceManager.GetString(resourceFile);
            String[] lines = regFile.Split('\n');
            
            if (!removeRegistryEntries(lines, "8.0"))
            {
                returnValue = false;
            }
            if (!removeRegistryEntries(lines, "9.0"))
            {
                returnValue = false;
            }
            
            writeLineLog("finished uninstalling registry entries from file " + resourceFile);
            return returnValue;
        }

        /// <summary>
        /// Deletes values line by line. A key is deleted when the next "[...]" header is reached,
        /// and the last key once the walk ends, so the values under a key are removed before the
        /// key itself. An exception on one line is logged and the walk continues.
        /// </summary>
        static bool removeRegistryEntries(String[] lines, String VSVersion)
        {
            writeLineLog("");
            writeLineLog("removing registry entries for Visual Studio version " + VSVersion);

            // exit code, indicating if there is any error
            bool returnValue = false;

            RegistryKey topKey = null;
            foreach (String line in lines)
            {
                try
                {
                    // get rid of leading and trailing spaces
                    String pline = line.Trim();

                    if (pline.Equals(""))
                        continue;

                    // Only ${VSVERSION} is substituted, so a line with another placeholder is used
                    // with that placeholder text as written.
                    pline = pline.Replace("${VSVERSION}", VSVersion);
                    pline = pline.Replace("\\\\", "\\");
                    pline = pline.Replace("\\\"", "\"");

                    if (pline.Trim().StartsWith("["))
                    {
                        String keyS = pline.Substring(1, pline.Length - 2);

                        RegistryKey tempKey = topKey;
                        // The next key is opened before the previous one is deleted. If openKey
                        // yields null, the value lines under that header are skipped until the
                        // next header.
                        topKey = Registry.openKey(keyS);

                        if (tempKey != null)
                        {
                            // RegistryKey.ToString returns the key's full name, which allows
                            // deletion by path after the handle is closed.
                            String keyToDelete = tempKey.ToString();
                            tempKey.Close();

                            writeLineLog("Deleting key " + keyToDelete);
                            Registry.deleteKey(keyToDelete);
                        }
                    }
                    else
                    {
                        if (topKey == null)
                        {
                            // if the top key is null then continue;
                            continue;
                        }
                        // Unlike creation, this splits on every '='; only the name part is needed
                        // for deletion.
                        String[] parts = pline.Split('=');
                        String nameS = parts[0];

                        //take off " " in value names
                        if (nameS.StartsWith("\"")) nameS = nameS.Substring(1, nameS.Length - 2);

                        writeLineLog("Deleting value " + nameS);

                        Registry.deleteValuePair(topKey, nameS);
                    }
                }
                catch (Exception ex)
                {
                    writeLineLog(ex.Message);
                    Console.Error.WriteLine(ex.Message);
                    returnValue = true;
                }
            }

            // The last header's key has no following header to trigger its deletion, so it is
            // deleted here after its values.
            try
            {
                if (topKey != null)
                {
                    String keyToDelete = topKey.ToString();
                    topKey.Close();
                    writeLineLog("Deleting key " + keyToDelete);
                    Registry.deleteKey(keyToDelete);
                }
            }
            catch (Exception ex)
            {
                writeLineLog(ex.Message);
                Console.Error.WriteLine(ex.Message);
                returnValue = true;
            }

            writeLineLog("finished removing registry entries for Visual Studio version " + VSVersion);
            return !returnValue;    // success
        }

        /// <summary>
        /// Walks the RegistryKeySet entries of the embedded map; each entry names a provider, a
        /// version and a registry resource. For every entry other than CommonTools that
        /// CheckProvider accepts, that resource is applied. A failed entry is rolled back and
        /// flagged, and the loop continues. A missing attribute or a bad map throws, which ends the
        /// whole walk as a failure. It returns true when nothing failed.
        /// </summary>
        static bool detectAndInstallProviderEntries()
        {
            bool returnValue = false;
            try
            {
                writeLineLog("");
                writeLineLog("detecting and installing provider entries");

                XmlDocument regFileMap = new XmlDocument();
                regFileMap.LoadXml(CommonToolsRegistryComponent.Resources.RegFileMap);

                XmlNodeList mapEntries = regFileMap.GetElementsByTagName("RegistryKeySet");
                DbProvidersEnum.Name.DbProvidersEnum dbProviderChecker = new DbProvidersEnum.Name.DbProvidersEnum();
                foreach (XmlNode mapEntry in mapEntries)
                {
                    String provInvName = mapEntry.Attributes["InvariantName"].Value;
                    String version = mapEntry.Attributes["Version"].Value;
                    String file = mapEntry.Attributes["value"].Value;

					//CommonTools provider will be done in installRegistryEntries --no need to try installing it again here
                    if (!provInvName.Equals("CommonTools") && dbProviderChecker.CheckProvider(provInvName, version))
                    {
                        // installRegistryEntries has already removed the CommonTools_reg entries
                        // on an exception, and this call also removes the provider resource's own
                        // entries.
                        if (!installRegistryEntries(file))
                        {
                            uninstallRegistryEntries(file);
                            returnValue = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writeLineLog(ex.Message);
                Console.Error.WriteLine(ex.Message);
                returnValue = true;
            }

            writeLineLog("finished detecting and installing provider entries");
            return !returnValue;
        }

        /// <summary>
        /// Removes the entries of every map resource, CommonTools included, without checking the
        /// providers, and continues after a failed one. It returns false if any removal failed or
        /// the map could not be read.
        /// </summary>
        static bool uninstallAllEntries()
        {
            bool returnValue = false;
            try
            {
                writeLineLog("");
                writeLineLog("uninstalling all entries");

                XmlDocument regFileMap = new XmlDocument();
                regFileMap.LoadXml(CommonToolsRegistryComponent.Resources.RegFileMap);

                XmlNodeList mapEntries = regFileMap.GetElementsByTagName("RegistryKeySet");
                DbProvidersEnum.Name.DbProvidersEnum dbProviderChecker = new DbProvidersEnum.Name.DbProvidersEnum();
                foreach (XmlNode mapEntry in mapEntries)
                {
                    String provInvName = mapEntry.Attributes["InvariantName"].Value;
                    String version = mapEntry.Attributes["Version"].Value;
                    String file = mapEntry.Attributes["value"].Value;

                    // The uninstall call is evaluated first, so it runs even after an earlier
                    // failure. For example, failures on the second of three entries leave
                    // returnValue true.
                    returnValue = !uninstallRegistryEntries(file) || returnValue;
                }

                //Special treatment for the VSAI 2008 extender dll which would not be able to remove itself.
                try 
                { 
                    // Personal is the user's documents folder. Directory.Delete without recursion
                    // throws when other files remain, and that exception, like a missing file, is
                    // swallowed without affecting the result.
                    String eAccessDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    eAccessDir += @"\Visual Studio 2008\Controls\IBM";
                    File.Delete(eAccessDir + @"\IBMDatatabaseActivity.dll");
                    Directory.Delete(eAccessDir);
                }
                catch { }
            }
            catch (Exception ex)
            {
                writeLineLog(ex.Message);
                Console.Error.WriteLine(ex.Message);
                returnValue = true;
            }

            writeLineLog("finished uninstalling all entries");
            return !returnValue;
        }

        /// <summary>
        /// Tries every DTE ProgID with a fresh ToolboxRegistration and always closes it in finally.
        /// Register runs only when Initialize succeeds. Exceptions are not caught: they leave the
        /// loop after Close and reach Main's catch, giving exit code 1. For example, 8.0 failing
        /// and 9.0 succeeding still returns true.
        /// </summary>
        static bool registerToolbox()
        {
            //If at least one registration suceeds, the method should return true;
            //Otherwise, return false
            bool returnValue = false;

            foreach (String dteID in DTEProgIDs)
            {
                ToolboxRegistration toolboxRegistration = new ToolboxRegistration();

                try
                {
                    bool result = toolboxRegistration.Initialize(dteID) && toolboxRegistration.Register();
                    if (result == true) { returnValue = true; }
                }
                finally
                {
                    toolboxRegistration.Close();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Mirror of registerToolbox, using Unregister, with the same closing and the same
        /// exception behavior.
        /// </summary>
        static bool unregisterToolbox()
        {
            //If at least one unregistration suceeds, the method should return true;
            //Otherwise, return false
            bool returnValue = false;

            foreach (String dteID in DTEProgIDs)
            {
                ToolboxRegistration toolboxRegistration = new ToolboxRegistration();

                try
                {
                    bool result = toolboxRegistration.Initialize(dteID) && toolboxRegistration.Unregister();
                    if (result == true) { returnValue = true; }
                }
                finally
                {
                    toolboxRegistration.Close();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Checks every map entry except CommonTools without stopping early; it returns true if any
        /// CheckProvider call succeeds. The "installed" line logged after each entry shows the
        /// running result, not that entry's own result. Exceptions propagate to Main.
        /// </summary>
        static bool isProviderInstalled()
        {
            writeLineLog("");
            writeLineLog("finding whether provider is installed");
            bool installed = false;
            XmlDocument regFileMap = new XmlDocument();
            regFileMap.LoadXml(CommonToolsRegistryComponent.Resources.RegFileMap);

            XmlNodeList mapEntries = regFileMap.GetElementsByTagName("RegistryKeySet");
            DbProvidersEnum.Name.DbProvidersEnum dbProviderChecker = new DbProvidersEnum.Name.DbProvidersEnum();
            foreach (XmlNode mapEntry in mapEntries)
            {
                String provInvName = mapEntry.Attributes["InvariantName"].Value;
                String version = mapEntry.Attributes["Version"].Value;
                String file = mapEntry.Attributes["value"].Value;

                if (!provInvName.Equals("CommonTools"))
                {
                    writeLineLog("Invariant: " + provInvName + " " + version);
                    if (dbProviderChecker.CheckProvider(provInvName, version))
                    {
                        installed = true;
                    }
                    writeLineLog("installed " + installed);
                }
            }

            writeLineLog("provider is " + ((installed)?"":"not ") + "installed");
            return installed;
        }
        /// <summary>
        /// Compares the provider's file version with this assembly's file version, each cut at its
        /// last dot. It returns true when this assembly has no file version attribute, and false
        /// when the provider version is null, since null never equals a string.
        /// </summary>
        static bool isVersionCompatible()
        {
            writeLineLog("Checking if the version of provider and tooling is compatible");
            writeLineLog("-------------------------------------------------------------");
            DbProvidersEnum.Name.DbProvidersEnum dbProviderChecker = new DbProvidersEnum.Name.DbProvidersEnum();
            String providerFileVersion = dbProviderChecker.getProviderFileVersion("IBM.Data.DB2");

            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            object[] objAttributes = executingAssembly.GetCustomAttributes(
                typeof(System.Reflection.AssemblyFileVersionAttribute), false);
            if (objAttributes != null && objAttributes.Length > 0)
            {
                System.Reflection.AssemblyFileVersionAttribute objFileVersion = 
                    objAttributes[0] as System.Reflection.AssemblyFileVersionAttribute;
                if (objFileVersion != null)
                {
                    // strip off revision/fix pack numbers, we only need major.minor
                    if (providerFileVersion != null)
						providerFileVersion = providerFileVersion.Substring(0, providerFileVersion.LastIndexOf('.'));
                    String currentFileVersion = objFileVersion.Version;     // the version in installer
                    if (currentFileVersion != null)
						currentFileVersion = currentFileVersion.Substring(0, currentFileVersion.LastIndexOf('.'));//remove the BLD
                    writeLineLog("Provider file version is: " + providerFileVersion 
                                    + "executing Assembly Version is : " + currentFileVersion);
					if (!String.Equals(providerFileVersion, currentFileVersion)) return false;
				}
            }
            
            return true;
        }
        
        /// <summary>
        /// COM automation through DTE and the MessageBox calls run on this thread, which this
        /// attribute makes a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            int rc;
            try
            {
                // The log opens before the arguments are parsed, so /quiet is looked for first.
                foreach (String arg in args)
                {
                    if (arg.ToLower().Equals(@"/quiet"))
                        loggingMode = LoggingMode.quiet;
                }
                openLog();

                // Every early return still passes through finally, so the log is always closed.
                rc = parseArgs(args);
                if (rc != VSIS_PGM_OK)
                {
                    return rc;
                }

                switch (mode)
                {
                    // Install order is core entries, then provider entries, then toolbox. Each
                    // failure returns at once, and earlier steps are undone only by the callees'
                    // own cleanup. A toolbox failure reuses exit code 6, the same as a core
                    // registry failure.
                    case ProgramMode.CT_INSTALL:
                        if (!installRegistryEntries("CommonTools_reg"))
                        {
                            // installRegistryEntries will perform a cleanup on error itself
                            return VSIS_PGM_EC_INSTALL_REG_ERR;
                        }

                        if (!detectAndInstallProviderEntries())
                        {
                            // detectAndInstallProviderEntries will perform a cleanup on error itself
                            return VSIS_PGM_EC_DETECT_AND_INSTALL_PROVIDER_ERR;
                        }

                        if (!registerToolbox())
                        {
                            return VSIS_PGM_EC_INSTALL_REG_ERR;
                        }
                        break;
                    case ProgramMode.CT_UNINSTALL:
                        // Short-circuit evaluation: unregisterToolbox runs only when
                        // uninstallAllEntries succeeded.
                        if (!uninstallAllEntries() || !unregisterToolbox())
                        {
                            return VSIS_PGM_EC_UNINSTALL_REG_ERR;
                        }

                        // Checking whether /DataProviders/{39B21764-295F-4DA0-88AF-41EF43E72AFB} key exist
                        RegistryKey dataProviderKey = Registry.openKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\" +
                            @"VisualStudio\10.0\DataProviders\{39B21764-295F-4DA0-88AF-41EF43E72AFB}");
                        // INSTALLDIR and VERSION are kept while the 10.0 data-provider key exists
                        // and are removed only when it is absent.
                        if (dataProviderKey == null)
                        {
                            writeLineLog("10.0 data provider key is null.");
                            deleteINSTALLDIRRegKey();
                        }
                        else
                        {
                            dataProviderKey.Close();
                        }
                       break;
                    case ProgramMode.REPAIR:
                        if (!detectAndInstallProviderEntries())
                        {
                            // detectAndInstallProviderEntries will perform a cleanup on error itself
                            return VSIS_PGM_EC_DETECT_AND_INSTALL_PROVIDER_ERR;
                        }
                        break;
                    case ProgramMode.CHECK_PROVIDER:
                        // The exit code is 9 when the provider is present and compatible, 11 on a
                        // version mismatch and 10 when no provider is found; this mode never
                        // returns 0.
                        if (isProviderInstalled())
                        {
                            if (isVersionCompatible())
                            {
                                return VSIS_PGM_EC_PROVIDER_VERSION_CHECK_OK;
                            }
                            else
                            {
                                writeLineLog("Versions of provider and executing assembly are not the same");
                                return VSIS_PGM_EC_PROVIDER_VERSION_CHECK_FAIL;
                            }
                        }
                        else
                        {
                            Console.WriteLine("To install IBM Database Add-Ins for Visual Studio, you " +
                                "must have one of the following providers installed: IBM Data Server Provider for .Net.");
                            return VSIS_PGM_EC_MISSING_PROVIDER;
                        }
                    case ProgramMode.CHECK_VS2010INSTALLED:
                        // The exit code is 14 or 15, never 0.
                        if (checkIfVS2010Installed())
                        {
                            return VSIS_PGM_EC_VS2010_IS_INSTALLED;
                        }
                        return VSIS_PGM_EC_VS2010_IS_NOT_INSTALLED;
                    case ProgramMode.VSAI2008HELP_INSTALL:
                        if (!installHelp2008())
                        {
                            return VSIS_PGM_EC_INSTALL_VSAI2008_HELP_FAIL;
                        }
                        break;
                    case ProgramMode.VSAI2010HELP_INSTALL:
                        if (!installHelp2010())
                        {
                            return VSIS_PGM_EC_INSTALL_VSAI2010_HELP_FAIL;
                        }
                        break;
                    // Only shows warnings; both paths fall through to break, so the exit code is 0
                    // in every case that does not throw.
                    case ProgramMode.CHECKPROVIDER_ERROR:
                        if (isProviderInstalled())
                        {
                            if (!isVersionCompatible())
                            {
                                MessageBox.Show(CNLS.loadString("VSAI_PROVIDER_DIFF_LEVEL", new String[] {"2.0", "2005,2008"}),
                                                    "IBM Database Add-Ins for Visual Studio",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Warning);
                                writeLineLog("Versions of 2.0 provider and executing assembly are not the same.");
                            }
                        }
                        else
                        {
                            MessageBox.Show(CNLS.loadString("VSAI_INSTALL_NO_PROVIDER_GEN", new String[] {"2005,2008", "2.0"}),
                                                "IBM Database Add-Ins for Visual Studio",
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Warning);
                            writeLineLog("To install IBM Database Add-Ins for Visual Studio, you must have one of the following 2.0 providers installed: IBM Data Server Provider for .Net.");
                        }

                        break;
                    case ProgramMode.NONE:
                        return VSIS_PGM_EC_NO_MODE;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                // Any exception not handled inside a mode step ends the run with exit code 1.
                writeLineLog(e.Message);
                Console.Error.WriteLine(e.Message);
                return VSIS_PGM_EC_UNKNOWN_ERR;
            }
            finally
            {
                closeLog();
            }

            return VSIS_PGM_OK;
        }

        /**
         *  Deletes the value corresponding to INSTALLDIR under HKLM\SOFTWARE\IBM\CommonTools
         *  and deletes HKLM\SOFTWARE\IBM\CommonTools if empty
         *  
         **/
        private static void deleteINSTALLDIRRegKey()
        {
            RegistryKey commonToolKey = Registry.openKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools");
            writeLineLog("deleting value INSTALLDIR");
            Registry.deleteValuePair(commonToolKey, "INSTALLDIR");
            Registry.deleteValuePair(commonToolKey, "VERSION");

            // if the HKLM\SOFTWARE\IBM\CommonTools key is empty, delete it too
            bool isEmpty = commonToolKey.SubKeyCount == 0 && commonToolKey.ValueCount == 0;
            commonToolKey.Close();
            if (isEmpty)
            {
                writeLineLog(@"deleting key HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools");
                Registry.deleteKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools");
            }
        }

        /// <summary>
        /// Treats Visual Studio 10.0 as installed when its InstallDir value is nonempty; the folder
        /// itself is not checked.
        /// </summary>
        private static bool checkIfVS2010Installed()
        {
            // get vs10 installdir from
            // HKLM\SOFTWARE\Microsoft\VisualStudio\10.0 InstallDir
            String VS2010InstallDir = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0", "InstallDir", string.Empty);

            if (VS2010InstallDir == null || VS2010InstallDir.Equals(String.Empty))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Installs three help packages from the msi folder under INSTALLDIR with msiexec. All
        /// three are attempted even after a failure, and any nonzero exit code makes the result
        /// false. INSTALLDIR is read from the registry because parseArgs cleared installDir and
        /// this mode does not refill it.
        /// </summary>
        static bool installHelp2008()
        {
            writeLineLog("Begin install Help 2008");
            bool isError = false;
            
            // Characters 3 and 4 of the tag give the region: "de-DE" becomes "_DE", selecting the
            // localized package, while "en-US" gives "" and the base package.
            locale = getLocale().Substring(3, 2);
            if (locale.CompareTo("US") != 0)
                locale = "_" + locale;
            else
                locale = "";

            String SHAInstallPackagePath = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", "INSTALLDIR", string.Empty);
            SHAInstallPackagePath += @"\msi\IBMVSHelp" + locale + ".msi";

            // /package installs the given .msi, and /quiet suppresses its UI; the path is quoted
            // because it may contain spaces.
            String cmd = "/package \"" + SHAInstallPackagePath + "\" /quiet";
            if (runProcess(@"msiexec", cmd) != 0)
            {
                writeLineLog("Install of VSAI Help for 2008 failed");
                isError = true;
            }

            SHAInstallPackagePath = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", "INSTALLDIR", string.Empty);
            SHAInstallPackagePath += @"\msi\DB2DPHelp.msi";
            cmd = "/package \"" + SHAInstallPackagePath + "\" /quiet";
            if (runProcess(@"msiexec", cmd) != 0)
            {
                writeLineLog("Install of DB2 provider Help for 2008 failed");
                isError = true;
            }

            SHAInstallPackagePath = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", "INSTALLDIR", string.Empty);
            SHAInstallPackagePath += @"\msi\IDSDPHelp.msi";
            cmd = "/package \"" + SHAInstallPackagePath + "\" /quiet";
            if (runProcess(@"msiexec", cmd) != 0)
            {
                writeLineLog("Install of IDS provider Help for 2008 failed");
                isError = true;
            }

            if (!isError)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Uninstalls first and ignores that result. The uninstall call also sets locale to a full
        /// tag such as "de-DE" and sets helpLibName, so the setup path becomes
        /// INSTALLDIR\cab\de-DE\helpcontentsetup.msha. It succeeds only when the help library
        /// manager exits with 0.
        /// </summary>
        static bool installHelp2010()
        {
            writeLineLog("In install Help 2010");
            uninstallHelp2010();
            writeLineLog("Begin install Help 2010");
            
            String installPath = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", "INSTALLDIR", string.Empty);
            String SetupPath = installPath + @"\cab\" + locale + @"\helpcontentsetup.msha";           
            
            String cmd = @"/product VS /version 100 /locale " + locale + " /install /silent /content \"" + getDefLocalContentLocn() + "\" /sourceMedia \"" + SetupPath + "\"";
            
            if (runProcess(get2010HelpLibMgrLocation(), cmd) == 0)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Appends \Microsoft\HelpLibrary to the app data folder; if that folder is null, string
        /// concatenation treats it as empty.
        /// </summary>
        static String getDefLocalContentLocn()
        {
            // get %APPDATA% location
            String DefLocalContentLocn = getAppDataLocation();
            DefLocalContentLocn += @"\Microsoft\HelpLibrary"; 
            
            return DefLocalContentLocn;
        }
        
        /// <summary>
        /// Calls getLocale, which sets locale and helpLibName. Content is identified by vendor,
        /// product name and the localized book name, with /silent suppressing UI.
        /// </summary>
        static bool uninstallHelp2010()
        {
            writeLineLog("Begin uninstall Help 2010");
            locale = getLocale();
            
            String cmd = @"/product vs /version 100 /locale " + locale + " /uninstall /silent /vendor \"IBM\" /productName \"IBM Database Add-Ins\" /mediaBookList \"" + helpLibName + "\"";
            
            if (runProcess(get2010HelpLibMgrLocation(), cmd) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the help library manager's path from an installer component value. It is empty
        /// when that value is absent, and runProcess then fails to start and returns -1.
        /// </summary>
        static String get2010HelpLibMgrLocation()
        {
            String LocalLMLoc = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\D425E3B021945254087D395DE91B4977", "7B25BB75B7B63F13984FE48EEFC5FED6", String.Empty);

            return LocalLMLoc;
        }        

        /// <summary>
        /// Runs a hidden process and returns its exit code, or -1 if it cannot start or anything
        /// throws. It waits up to 300000 ms (five minutes). If the process is still running after
        /// that, reading ExitCode throws InvalidOperationException, which is caught, so the result
        /// is -1.
        /// </summary>
        static int runProcess(String fileName, String cmd)
        {
            writeLineLog("fileName = " + fileName + ", cmd = " + cmd);
            int exitCode = -1;
            
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, cmd);
                using (Process process = new Process())
                {
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo = startInfo;
                    process.Start();

                    process.WaitForExit(300000);

                    exitCode = process.ExitCode;
                    writeLineLog(" exitCode for cmd " + cmd + " is " + exitCode);
                }
            }
            catch (Exception e)
            {
                writeLineLog(e.ToString() + " exitCode is " + exitCode);
            }

            return exitCode;
        }

        /// <summary>
        /// Maps the low two hex digits of the current culture's LCID, the primary language, to a
        /// culture tag and sets helpLibName to match. For example, German LCID 0x0407 formats as
        /// "407", giving "07" and "de-DE". Any unmatched language gives "en-US". InstalledUICulture
        /// is only logged.
        /// </summary>
        private static String getLocale()
        {
            String returnValue = @"en-US";
            String LCIDHex;
            int LCIDint = System.Globalization.CultureInfo.CurrentCulture.LCID;
            LCIDHex = LCIDint.ToString("x");
            
            String installedLCIDHex;
            int installedLCIDint = System.Globalization.CultureInfo.InstalledUICulture.LCID;
            installedLCIDHex = installedLCIDint.ToString("x");
            
            writeLog("installedLCID " + installedLCIDHex + " ");
            writeLog("LCID " + LCIDHex + " ");
            
            if (null != LCIDHex)
            {
                //we are only checking the low order digits
                String lowOrderDigitsLCID = LCIDHex.Substring(LCIDHex.Length - 2, 2);
                writeLog("lowOrderDigitsLCID " + lowOrderDigitsLCID + " ");
                switch (lowOrderDigitsLCID)
                {
                        case "09" :
                            returnValue = @"en-US";
                            helpLibName = "English Help Library";
                            break;
                        case "07" :
                            returnValue = @"de-DE";
                            helpLibName = "Deutsche Hilfetextbibliothek";
                            break;
                        case "0a" :
                            returnValue = @"es-ES";
                            helpLibName = "Biblioteca de ayuda en español";
                            break;
                        case "0c" :
                            returnValue = @"fr-FR";
                            helpLibName = "Bibliothèque d'aide en français";
                            break;
                        case "10" :
                            returnValue = @"it-IT";
                            helpLibName = "Libreria della guida in italiana";
                            break;
                        case "11" :
                            returnValue = @"ja-JP";
                            helpLibName = @"日本語のヘルプ・ライブラリー";
                            break;
                        case "12" :
                            returnValue = @"ko-KR";
                            helpLibName = @"도움말 라이브러리(한국어)";
                            break;
                        case "04" :
                            // Chinese variants share primary language 04, so the full LCID is
                            // reformatted as four uppercase digits to match the values compared in
                            // getLocaleForChineseLang.
                            LCIDHex = LCIDint.ToString("X4");
                            installedLCIDHex = System.Globalization.CultureInfo.InstalledUICulture.LCID.ToString("X4");
                            writeLog("installedLCID Chinese " + installedLCIDHex + " ");
                            writeLog("LCID Chinese " + LCIDHex + " ");
                            returnValue = getLocaleForChineseLang(LCIDHex);
                            break;
                        default:
                            returnValue = @"en-US";
                            helpLibName = "English Help Library";
                            break;
                }
            }
            writeLog("Locale " + returnValue + " ");
            writeLog("helpLibName " + helpLibName + " ");
            return returnValue;
        }

        /// <summary>
        /// The LCIDs "0404", "0C04" and "1404" give "zh-TW" and the traditional-script library
        /// name; any other value, such as "0804", gives "zh-CN". The comparison expects four
        /// uppercase hex digits.
        /// </summary>
        private static String getLocaleForChineseLang(String LCID)
        {
            if ((LCID.CompareTo("0404") == 0) || (LCID.CompareTo("0C04") == 0) || (LCID.CompareTo("1404") == 0))
            {
                helpLibName = @"繁體中文說明檔案庫";
                return "zh-TW";
            }

            helpLibName = @"中文帮助库";
            return "zh-CN";
        }
    }
}
