using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.OLE.Interop;

namespace CommonToolsRegistryComponent 
{
    /// <summary>
    /// Summary description for ToolboxRegistration.
    /// </summary>
    public class ToolboxRegistration
    {
        private _DTE _dte;
        private ToolBox _tbx;
        private CompInfo[] _comps;
        private bool templateFound;
        private bool initialToolboxVisibility;
        private Window toolboxWindow;
        private string tempSolutionDirectory;
        private Solution2 solution;

        // These exist to resolve edge cases where we are interfering with OLE communication with DTE.
        private IMessageFilter oldFilter;
        private IMessageFilter newFilter;
        
        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IMessageFilter newFilter, out IMessageFilter oldFilter);

        /// <summary>
        /// Initializes _dte and _tbx members for working with the toolbox.
        /// </summary>
        /// <param name="DTEProgID">The DTE ProgID with the desired version</param>
        /// <returns>true on success for retrieving the version specific toolbox</returns>
        public bool Initialize(string DTEProgID)
        {
            try 
            {
                Program.writeLineLog("");
                Program.writeLineLog("initializing toolbox registration for " + DTEProgID);
                                
                // Set a custom message handling filter to workaround 
                // RPC_E_CALL_REJECTED errors
                newFilter = new MessageFilter();
                oldFilter = null;
                // A failure is only logged; the DTE calls then run without retry handling.
                int hr = CoRegisterMessageFilter(newFilter, out oldFilter);
                if (hr >= 0)
                    Program.writeLineLog("Registered MessageFilter");
                else
                    Program.writeLineLog("CoRegisterMessageFilter failed: 0x" + hr.ToString("x"));
                                
                Type dteType = Type.GetTypeFromProgID(DTEProgID);

                if (dteType == null) {
                    return false;
                }

                /**
				 * Create a DTE object
				 ***/
                _dte = Activator.CreateInstance(dteType, true) as _DTE;

                // The ProgID names a COM class that is expected to expose _DTE; any other object
                // is treated as a failure.
                if (_dte == null) {
                    return false;
                }
                Program.writeLineLog("created _dte");
                Program.writeLineLog(_dte.Version);
                
                // Keeps the IDE from showing dialogs while it is driven unattended.
                _dte.SuppressUI = true;

                /**
				 * get a new, blank solution
				 **/
                solution = _dte.Solution as Solution2;
                Program.writeLineLog("Created solution");

                //retrieve a template in the project directory, try to get a c# template first,
                //falling back to vb if that's not available
                string templateFile = "";
                try
                {
                    //the below line will fail if the c# project template isn't registered, so
                    //if this fails fall back to the Visual Basic template
                    templateFile = solution.GetProjectTemplate("WindowsControlLibrary.zip", "CSharp");
                    Program.writeLineLog("Found C# template");
                }
                catch (FileNotFoundException) //catch exception that template isn't found and use visual basic template
                {
                    Program.writeLineLog("CSharp template not found");
                }
                // An empty result, and not only an exception, also falls through to the Visual
                // Basic template.
                if (templateFile.Length == 0)
                {
                    try
                    {
                        //the below line will fail if the vb project template isn't registered, so
                        //if this fails do nothing as we've looped through the available project
                        //templates
                        templateFile = solution.GetProjectTemplate("WindowsControl.zip", "VisualBasic");
                        Program.writeLineLog("Found VB template");
                    }
                    catch (FileNotFoundException)
                    {
                        Program.writeLineLog("Visual Basic template not found");
                        templateFound = false;
                        // Returning true without a template makes Register and Unregister do
                        // nothing, since both check templateFound.
                        return true; //return true here and rely on the ProgramMode check for backward compatability
                    }
                }
                templateFound = true;

                //save the filename of the project template to later be removed, gets hard to clean up later
                //after the solution has been colsed
                tempSolutionDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("B"));
                String pathToTempProject = Path.Combine(tempSolutionDirectory, "ToolboxTempProject");
                String tempName = "ToolboxTempProject";

                // The toolbox is reached through a project that is opened in the solution.
                solution.AddFromTemplate(templateFile, pathToTempProject, tempName, true);
                Program.writeLineLog("Created temp project");

                Project temporaryProject = solution.Projects.Item(1);
                Configuration config = temporaryProject.ConfigurationManager.ActiveConfiguration;

                // This property must exist in the template's configuration, otherwise Item throws
                // and Initialize rethrows.
                config.Properties.Item("UseVSHostingProcess").Value = false;
                Program.writeLineLog("Disabled vshost");

                //get handle to the toolbox
                String toolBoxGuid = "{B1E99781-AB81-11D0-B683-00AA00A3EE26}";
                toolboxWindow = _dte.Windows.Item(toolBoxGuid);
                // The original visibility is stored so that Close can restore it.
                initialToolboxVisibility = toolboxWindow.Visible;

                toolboxWindow.Activate();
                _tbx = toolboxWindow.Object as ToolBox;
                if (_tbx == null) {
                    Program.writeLineLog("_tbx == null");
                    return false;
                }

                _dte.ExecuteCommand("View.PropertiesWindow", string.Empty);
                Program.writeLineLog("executed View.PropertiesWindow");

                // The provider's designer components, which Register adds and Unregister deletes.
                _comps = new CompInfo[] {
                    new CompInfo("DB2Connection", "IBM.Data.DB2.DB2Connection"),
                    new CompInfo("DB2Command", "IBM.Data.DB2.DB2Command"),
                    new CompInfo("DB2DataAdapter", "IBM.Data.DB2.DB2DataAdapter") };

            }
            catch (Exception e)
            {
                Program.writeLineLog(e.ToString());
                // The error is logged and then rethrown, so callers still see the failure.
                throw;
            }
            return true;
        }

        /// <summary>
        /// Close the _dte and the _tbx objects
        /// </summary>
        /// <returns>True when successful, false otherwise</returns>
        public bool Close() 
        {
            //it's kind of confusing, but set the values back to original
            if (toolboxWindow != null) 
            {
                toolboxWindow.Visible = initialToolboxVisibility;
            }
            
            if (solution != null)
            {
                // The solution is closed without saving, before Quit, so the IDE does not ask
                // about unsaved changes.
                solution.Close(false);
                solution = null;
                Program.writeLineLog("Closed solution");
            }

            if (_dte != null) 
            {
                _dte.Quit();
                _dte = null;
                Program.writeLineLog("Closed _dte");
            }

            // Deletion is retried up to ten times, 100 ms apart, only while access is denied,
            // because the IDE may still hold files; any other error stops the retries.
            if (tempSolutionDirectory != null && Directory.Exists(tempSolutionDirectory))
            {
                for (int i = 0 ; i < 10 ; i++)
                {
                    try
                    {
                        Directory.Delete(tempSolutionDirectory, true);
                        Program.writeLineLog("Deleted " + tempSolutionDirectory);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        Program.writeLineLog("UnauthorizedAccessException deleting directory " + tempSolutionDirectory);
                        Program.writeLineLog(uae.Message);
                        System.Threading.Thread.Sleep(100);
                        Program.writeLineLog("Retrying");
                        continue; //retry
                    }
                    catch (Exception e)
                    {
                        Program.writeLineLog("Error deleting directory " + tempSolutionDirectory);
                        Program.writeLineLog(e.Message);
                    }
                    break; //break if there's an exception other than UnauthorizedAccessException
                }            
            }

            // Clean up.
            // The release may not be necessary since we are leaving the application,
            // but just to be extra tidy we'll release COM
            // "Also, GC.Collect forces unreferenced managed COM objects to 
            // release immediately without having to wait until the 
            // application terminates."
            System.GC.Collect();
            // Collecting and waiting for finalizers releases the COM references before the earlier
            // filter is put back.
            System.GC.WaitForPendingFinalizers();

            IMessageFilter uselessFilter;
            // The earlier filter is restored even when registration failed.
            int hr = CoRegisterMessageFilter(oldFilter, out uselessFilter);
            if (hr >= 0)
                Program.writeLineLog("Unregistered MessageFilter");
            else
                Program.writeLineLog("CoRegisterMessageFilter failed: 0x" + hr.ToString("x"));

            Program.writeLineLog("finished registering toolbox");
            return true;
        }

        /// <summary>
        /// Mark the components that are already present in the DB2 tab of the toolbox.
        /// </summary>
        /// <param name="tab">The DB2 tab we need to work with in the Toolbox</param>
        private void ResetToolBoxTab(ToolBoxTab tab) {
            foreach (ToolBoxItem item in tab.ToolBoxItems) {
                foreach (CompInfo compInfo in _comps) {
                    if (item.Name.Equals(compInfo._name)) {
                        compInfo._toolboxItem = true;
                        Program.writeLineLog("found toolbox item " + compInfo._name);
                    }
                }
            }
        }

        /// <summary>
        /// Delete our components from the DB2 tab in the Toolbox.
        /// </summary>
        /// <param name="tab">The DB2 tab we need to work with in the Toolbox</param>
        private void DeleteToolBoxTab(ToolBoxTab tab) {
            // Walking backward keeps the remaining indexes valid after deletes, and Item is
            // 1-based, so i + 1.
            for (int i = tab.ToolBoxItems.Count - 1; i >= 0; i--) {
                ToolBoxItem toolBoxItem = tab.ToolBoxItems.Item(i + 1);
                for (int j = 0; toolBoxItem != null && j < _comps.Length; j++) {                    
                    if (toolBoxItem.Name.Equals(_comps[j]._name)) {
                        toolBoxItem.Delete();
                        // Setting it to null stops the inner loop, so the deleted item is not
                        // touched again.
                        toolBoxItem = null;
                        Program.writeLineLog("deleted toolbox item " + _comps[j]._name);
                    }
                }
            }
        }

        /// <summary>
        /// Register the Designer Items in the toolbox.
        /// </summary>
        /// <returns>true when successful, false otherwise</returns>
        public bool Register() 
        {
            Program.writeLineLog("");
            Program.writeLineLog("registering toolbox");
            bool retVal = true;

            //register the toolbox items (i.e. the designer windows)
            if (templateFound)
            {
                ToolBoxTabs tabs = _tbx.ToolBoxTabs;

                ToolBoxTab toolTab = null;

                //try to get an existing tab for the Data toolbox
                try
                {
                    // Item throws ArgumentException when the tab is missing, so a new tab is added
                    // instead.
                    toolTab = tabs.Item(DB2Constants.DB2_TOOLTAB_NAME);
                    Program.writeLineLog("found data tab");
                    ResetToolBoxTab(toolTab);
                    Program.writeLineLog("Reset data tab");
                }
                catch (System.ArgumentException)
                {
                    // A newly added tab has no items to mark, so every component is added.
                    toolTab = tabs.Add(DB2Constants.DB2_TOOLTAB_NAME);
                    Program.writeLineLog("Added data tab");
                }

                toolTab.Activate();
                Program.writeLineLog("Activated tool tab");

                int numComps = _comps.Length;
                string assemblyQualifiedName = string.Empty;

                Program.writeLineLog("Before: toolbox contains: ");
                foreach (ToolBoxItem item in toolTab.ToolBoxItems)
                    Program.writeLineLog("\t" + item.Name);

                //add the new items to the tool tab
                for (int i = 0; i < numComps; i++)
                {
                    if (!_comps[i]._toolboxItem)
                    {
                        assemblyQualifiedName = string.Format("{0}, {1}", _comps[i]._className, _comps[i]._assemblyName);
                        Program.writeLineLog("Adding toolbox item " + _comps[i]._name + " with " + assemblyQualifiedName);
                        toolTab.ToolBoxItems.Add(_comps[i]._name,
                                                                     assemblyQualifiedName, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
                    }
                }

                Program.writeLineLog("After: toolbox contains: ");
                foreach (ToolBoxItem item in toolTab.ToolBoxItems)
                    Program.writeLineLog("\t" + item.Name);

                // retVal is never set to false, so this always logs success.
                Program.writeLineLog("Registration " + (retVal ? "suceeded" : "failed"));
            }

            return retVal;
        }

        /// <summary>
        /// Unregister the Designer items in the toolbox.
        /// </summary>
        /// <returns>True when successful, false otherwise</returns>
        public bool Unregister()
        {
            Program.writeLineLog("");
            Program.writeLineLog("unregistering toolbox");

            //unregister the toolbox items (i.e. the designer windows)
            if (templateFound)
            {
                ToolBoxTabs tabs = _tbx.ToolBoxTabs;

                ToolBoxTab toolTab = null;

                try
                {
                    // A missing tab throws ArgumentException, and that is treated as nothing to
                    // remove.
                    toolTab = tabs.Item(DB2Constants.DB2_TOOLTAB_NAME);
                    DeleteToolBoxTab(toolTab);
                    Program.writeLineLog("Deleted toolbox tab");
                }
                catch (ArgumentException)
                {
                    Program.writeLineLog("Nothing to uninstall");
                }
            }

            Program.writeLineLog("finisihed unregistering toolbox");
            return true;
        }
    }
}
