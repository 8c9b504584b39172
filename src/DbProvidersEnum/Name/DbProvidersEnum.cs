/*
 * Answers questions about the data providers registered with DbProviderFactories, using the
 * provider table read once in the constructor. CheckProvider scans every row for a matching
 * invariant name and, if a version is given, a matching version inside the assembly-qualified
 * name. getProviderFileVersion loads a provider assembly and reads its file version attribute.
 */
using System;
using System.Data.Common;
using System.Data;
using System.Reflection;

namespace DbProvidersEnum.Name
{
	internal class DbProvidersEnum
	{
		private DataTable dt;
		
		public DbProvidersEnum()
		{
			dt = DbProviderFactories.GetFactoryClasses();
		}

		public bool CheckProvider(string InvariantName)
		{
			return CheckProvider(InvariantName, null);
		}

		public string getProviderFileVersion(string InvariantName)
		{
			if (dt == null)
			{
				throw new System.ArgumentNullException();
			}

			string fileVersion = null;
			string assemblyName = null;
			DataRow TheRow;
			
			TheRow = dt.Rows.Find("IBM.Data.DB2");
		
			if(TheRow!=null)
			{
				object assemblyInfo = TheRow["AssemblyQualifiedName"];
				if(assemblyInfo != null)
				{
					String AssemblyQualifiedNameString = assemblyInfo.ToString();
					String[] args = AssemblyQualifiedNameString.Split(new char[] { ',' }, 2);
					if (args.Length > 1)
						assemblyName = args[1].Trim();
					
					if((assemblyName!=null)&&(assemblyName!=""))
					{
						Assembly a = System.Reflection.Assembly.Load(assemblyName);
						object[] attrs = a.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
						if (attrs != null) 
						{
							if (attrs.Length > 0) 
							{
								AssemblyFileVersionAttribute version = attrs[0] as AssemblyFileVersionAttribute;
								if (version != null) 
								{
									fileVersion = version.Version;
								}
							}
						}

					}
				}		
			}

			   // This is null when the row, the assembly name or the attribute is missing.
			   return fileVersion;

		}

		public bool CheckProvider(string InvariantName, string Version)
		{
			if (dt == null)
			{
				throw new System.ArgumentNullException();
			}
			
			foreach (System.Data.DataRow TheRow in dt.Rows )
			{
				if(CheckProviderWithInvariantName(TheRow, InvariantName))
				{
					// A null version accepts the first row with a matching name.
					if(Version == null)
						return true;

					if(CheckProviderVersion(TheRow, Version))
						return true;	
				}

			}

			return false;
		}

		private bool CheckProviderWithInvariantName(DataRow TheRow, string InvariantName)
		{
			foreach (System.Data.DataColumn TheColumn in dt.Columns)
			{
				string TheColumnName = TheColumn.ColumnName;
				if (TheColumnName=="InvariantName")
				{
					string InvariantNameInTable = TheRow[TheColumn].ToString();
					// The comparison is case-sensitive, so names that differ only in case do not
					// match.
					if(String.Compare(InvariantNameInTable, InvariantName) == 0)
					{
						return true;
					}
				}
			}

			return false;	

		}

		private bool CheckProviderVersion(DataRow TheRow, string Version)
		{
			foreach (System.Data.DataColumn TheColumn in dt.Columns)
			{
				string TheColumnName = TheColumn.ColumnName;
				if (TheColumnName=="AssemblyQualifiedName")
				{
					string AssemblyQualifiedNameInTable = TheRow[TheColumn].ToString();
					if(AssemblyQualifiedNameInTable.Contains( "Version=" + Version))
					{
						return true;
					}
				}
			}

			return false;

		}

	}
}
