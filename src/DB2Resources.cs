/*
 * Caches one DB2Resource per culture and sends every lookup through that cache. Each cached
 * resource loads the same file name, db2nmp.xml unless another is given. Calls without a culture
 * use the culture fixed at construction. Enumeration goes to the cached resource for that default
 * culture, so its cursor persists between calls.
 */
using System;
using System.Collections;
using System.Globalization;

namespace CommonToolsRegistryComponent
{
	public class DB2Resources : System.Collections.IEnumerator
	{
		private const string DB2NMP_RESOURCE_FILE = "db2nmp.xml";

		private string m_resFileName = DB2NMP_RESOURCE_FILE;
		private Hashtable m_resourceTable = new Hashtable();
		private CultureInfo m_defaultCulture = CultureInfo.CurrentCulture;

		public DB2Resources()
		{
		}

		public DB2Resources(CultureInfo cultureInfo)
		{
			m_defaultCulture = cultureInfo;
		}

		public DB2Resources(string resFileName)
		{
			m_resFileName = resFileName;
		}

		public string GetString(string stringID)
		{
			return GetResource(m_defaultCulture).GetString(stringID, null);
		}

		public string GetString(string stringID, string[] tokens)
		{
			return GetResource(m_defaultCulture).GetString(stringID, tokens);
		}

		public string GetString(CultureInfo cultureInfo, string stringID)
		{
			return GetResource(cultureInfo).GetString(stringID, null);
		}

		public string GetString(CultureInfo cultureInfo, string stringID, string[] tokens)
		{
			return GetResource(cultureInfo).GetString(stringID, tokens);
		}

		private DB2Resource GetResource(CultureInfo cultureInfo)
		{
			DB2Resource resource;

			// The unlocked check serves cultures that are already cached. The second check inside
			// the lock stops two threads that both miss from each building and adding a resource,
			// where the second Add would throw on the duplicate key.
			if(m_resourceTable.Contains(cultureInfo))
			{
				resource = (DB2Resource)m_resourceTable[cultureInfo];
			}
			else
			{
				//lock 'this' by 'synchronize'
				lock(this)
				{
					if(m_resourceTable.Contains(cultureInfo))
					{
						resource = (DB2Resource)m_resourceTable[cultureInfo];
					}
					else
					{
						// If the constructor fails, nothing is cached, so the next call tries the
						// load again.
						resource = new DB2Resource(cultureInfo, m_resFileName);
						m_resourceTable.Add(cultureInfo, resource);
					}
				}//end of lock
			}/*end of if else Contains*/

			return resource;
		}

		/****************************** IEnumerator ******************************/

		public object Current
		{
			get {return GetResource(m_defaultCulture).Current;}
		}

		public bool MoveNext()
		{
			return GetResource(m_defaultCulture).MoveNext();
		}

		public void Reset()
		{
			GetResource(m_defaultCulture).Reset();
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this;
		}

	}/*end of DB2Resources*/

}/*end of CommonToolsRegistryComponent*/
