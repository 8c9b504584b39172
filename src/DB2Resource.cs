/*
 * Loads one XML message file, chosen by culture, and returns its strings by XPath-style ID,
 * filling in numbered placeholders. The constructor takes a root folder from a registry value or
 * from Program.installDir, and GetMsgPath picks the culture's folder under msg. The loaded
 * NLS_STRINGS element becomes m_topNode. The same object also enumerates that element's children,
 * with m_currNode as a shared cursor that starts at m_topNode.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Globalization;
using System.Windows.Forms;

namespace CommonToolsRegistryComponent
{
	public class DB2Resource: IEnumerator
	{
		private const string DEFAULT_RESOURCE_FILE_NAME= "db2vsnls.xml";

		private System.Xml.XmlNode m_topNode;
		private System.Xml.XmlNode m_currNode;

		public DB2Resource():this(CultureInfo.CurrentCulture, null, null)
		{
		}

		public DB2Resource(string szResFileName):this(CultureInfo.CurrentCulture, szResFileName, null)
		{}

		public DB2Resource(string szResFileName, string szMsgPath):this(CultureInfo.CurrentCulture, szResFileName, szMsgPath)
		{}

		public DB2Resource(CultureInfo cultureInfo, string szResFileName):this(cultureInfo, szResFileName, null)
		{}

		public DB2Resource(CultureInfo cultureInfo, string szResFileName, string szMsgPathRoot)
		{
			if(szResFileName == null)
			{
				szResFileName = DEFAULT_RESOURCE_FILE_NAME;
			}			
			if(szMsgPathRoot == null)
			{
                // An empty or missing registry value falls back to Program.installDir.
                szMsgPathRoot = (string) Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\CommonTools", @"INSTALLDIR", "");
                if (szMsgPathRoot == null || szMsgPathRoot.Trim().Length == 0)
                {
                    szMsgPathRoot = Program.installDir;
                }
            }

			// Now need to find the language selected for Visual Studio so 	
			// we can grab the correct language filename. 		
			string szMsgPath = GetMsgPath(szMsgPathRoot, cultureInfo, szResFileName); 
			string szPath = Path.Combine(szMsgPath, szResFileName);

			FileStream stream=null;

			try
			{
				stream = new FileStream(szPath, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (IOException)
			{
				throw new IOException("SQL0035N  The file \""+szPath+"\" cannot be opened.");
			}

			XmlDocument document = new XmlDocument();
			// With no resolver, the load does not fetch external DTDs or entities.
			document.XmlResolver = null;
			document.Load(stream);

			stream.Close();
		
			string szPathExpr = "/NLS_STRINGS";
			// If the root element is not NLS_STRINGS, this is null and every later GetString fails
			// with SQL10007N.
			m_topNode = document.SelectSingleNode(szPathExpr);
			m_currNode = m_topNode;
		}

		private string GetRegistryValue( string subKey, string keyName )
		{
			RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
			RegistryKey rkey = null;
			string strKey = null;

			rkey = localMachine.OpenSubKey(subKey);

			if (rkey != null) 
			{
				strKey = (string)rkey.GetValue(keyName);
				rkey.Close();
			}

			return strKey;
		}
		
		private string GetMsgPath(string szMsgPathRoot, CultureInfo cultureInfo, string szResFileName)
		{

			string szMsgPath;

			if(szMsgPathRoot != null)
			{

				// when the current thread's culture is a child or neutral, like "zh-CN", get the szID
				// like "zh_CN" to match "DB2 LUW"
				string szID=cultureInfo.ToString().Replace("-","_");
			
				szMsgPath = Path.Combine(Path.Combine(szMsgPathRoot, "msg"), szID);

				if(!File.Exists(Path.Combine(szMsgPath, szResFileName)))
				{
					// this is a local which DB2's not really support, we can try
					// first char group ranlomly
					string szTwoLetterIsoName = cultureInfo.TwoLetterISOLanguageName;
					// For "pt-PT" with no pt_PT file, this matches folders such as "pt_BR" and
					// takes the first one returned. GetDirectories returns full paths, so the
					// Path.Combine below gives that path unchanged.
					string[] szPaths = Directory.GetDirectories(Path.Combine(szMsgPathRoot, "msg"), szTwoLetterIsoName+"_??", SearchOption.TopDirectoryOnly); //"en","ja","tw"
				
					if(szPaths!=null && szPaths.Length>0)
						szMsgPath = Path.Combine(Path.Combine(szMsgPathRoot, "msg"), szPaths[0]);
					else // still cannot find, just use English.
						szMsgPath = Path.Combine(Path.Combine(szMsgPathRoot, "msg"), "en_US");
				}
			}
			else
			{
				// With no root, the file name alone is opened later, relative to the working
				// directory.
				szMsgPath="";
			}

			return szMsgPath;
		}

		public string GetString(string stringID)
		{
			return GetString(stringID, null);
		}

		public string GetString(string stringID, string[] subStrings)
		{
			try
			{
				// The ID is evaluated as an XPath below NLS_STRINGS. A missing node gives a null
				// reference, which the catch turns into SQL10007N, as it does for any bad XPath.
				string strMsg =m_topNode.SelectSingleNode(stringID).InnerText.Trim();

				if(subStrings==null) return strMsg;

				// Example: "Copy %1 to %2" with {"a","b"} first replaces %2 with "b", then %1 with
				// "a", giving "Copy a to b".
				for(int i=subStrings.Length-1; i>=0; i--)
				{
					string subString = subStrings[i];
					int replacer = i+1;
					// Placeholders are 1-based: subStrings[0] replaces "%1". The highest runs
					// first, so "%1" no longer meets the start of "%10".
					strMsg = strMsg.Replace("%"+replacer, subString);
				}
				return strMsg;
			}
			catch (Exception)
			{
				throw new System.Exception("SQL10007N Message \""+stringID+"\" could not be retrieved.  Reason code: \"4\".");
			}
		}

		/****************************** IEnumerator ******************************/

		public object Current
		{
			get 
			{
				// Current is only valid after a MoveNext call that returned true. Before that, or
				// past the end, it throws.
				if(m_currNode==m_topNode || m_currNode==null) throw new InvalidOperationException() ;

				return m_currNode.Name+": "+m_currNode.InnerText.Trim();
			}
		}

		public bool MoveNext()
		{
			if(m_currNode != null)
			{
				if(m_currNode != m_topNode)
					m_currNode = m_currNode.NextSibling;
				else
					m_currNode = m_topNode.FirstChild;	
			
				while(m_currNode!=null && m_currNode.Name=="#comment") m_currNode = m_currNode.NextSibling;

				if(m_currNode != null) 
					return true;
				else 
					return false;
			}

			return false;
		}

		public void Reset()
		{
			m_currNode=m_topNode;
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this;
		}

	}/*end of DB2Resource*/

}/* end of CommonToolsRegistryComponent */
