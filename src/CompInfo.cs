/*
 * Describes one toolbox component: display name, class name, source assembly, and whether it
 * already exists.
 */
using System;

namespace CommonToolsRegistryComponent
{
	/// <summary>
	/// Summary description for CompInfo.
	/// </summary>
	sealed class CompInfo
	{
		public string _name;
		public string _className;
		public string _assemblyName;
		public bool _toolboxItem;
		internal CompInfo(string name, string className)
		{
			_name = name;
			_className = className;
			_assemblyName = String.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", 
						DB2Constants.DB2_ASSEMBLY_NAME, DB2Constants.DB2_ASSEMBLY_VERSION40, DB2Constants.PUBLIC_KEY_TOKEN);
			// Starts false, so the item is added unless a toolbox scan finds it.
			_toolboxItem = false;
		}
	}					
}
