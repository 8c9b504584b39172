using System;
using Microsoft.Win32;

namespace CommonToolsRegistryComponent
{
	/// <summary>
	/// Summary description for Registry.
	/// </summary>
	class Registry
	{		
		/**
		 * This method returns the base key of the specified path as a RegistryKey 
		 **/
		private static RegistryKey getBaseKey(String path)
		{
			// Matching is by prefix, so the hive name must lead the path exactly as written; an
			// unknown hive yields null and the callers then fail when they use it.
			if (path.StartsWith("HKEY_LOCAL_MACHINE"))
				return Microsoft.Win32.Registry.LocalMachine;
			else if (path.StartsWith("HKEY_CURRENT_USER"))
				return Microsoft.Win32.Registry.CurrentUser;
			else if (path.StartsWith("HKEY_CLASSES_ROOT"))
				return Microsoft.Win32.Registry.ClassesRoot;
			else if (path.StartsWith("HKEY_USERS"))
				return Microsoft.Win32.Registry.Users;
			else if (path.StartsWith("HKEY_CURRENT_CONFIG"))
				return Microsoft.Win32.Registry.CurrentConfig;
			else return null;
		}
		
		/**
		 *  This method opens the specified key, and creates it if it does not exist.
		 **/
		public static RegistryKey createKey(String path)
		{					
			RegistryKey key = getBaseKey(path);
			// Everything after the first backslash is the subkey path, e.g.
			// "HKEY_CURRENT_USER\Software\X" gives "Software\X"; a path with no backslash gives
			// the whole string, because IndexOf returns -1 and adding one makes 0.
			key = key.CreateSubKey(path.Substring(path.IndexOf('\\')+1));						
			
			return key;
		}
		
		

		/**
		 *  This method opens the specified key in write mode.  It is assumed that 
		 *  the key already exists
		 **/
		public static RegistryKey openKey(String path) 
		{
			RegistryKey key = getBaseKey(path);
			// The key is opened writable; a missing key gives null rather than an exception.
			key = key.OpenSubKey(path.Substring(path.IndexOf('\\')+1), true);
			
			return key;
		}
		
		/**
		 * This method sets a value in the given key
		 **/
		public static void createValuePair(RegistryKey key, String valueName, String valueData)
		{	
			//strip the quotes if they exist
			if (valueName.StartsWith("\""))
				valueName = valueName.Substring(1, valueName.Length-2);
			// The quote stripping assumes a closing quote as well; one character is cut from each
			// end whatever the last character is.
			if (valueData.StartsWith("\""))
				valueData = valueData.Substring(1, valueData.Length-2);
			//if the valuename is just a @, that just means the default value
			if (valueName.Trim().Equals("@"))
				valueName = null;
			//if the line starts with "dword:", then it should be set as a 32 bit integer
			//otherwise as a string
			if (valueData.ToLower().StartsWith("dword:"))
				key.SetValue(valueName, unchecked((Int32)long.Parse(valueData.Substring(6), System.Globalization.NumberStyles.HexNumber)), RegistryValueKind.DWord);
			else
				key.SetValue(valueName, valueData, RegistryValueKind.String);
		}
		
		/**
		 * Delete the given registry entry
		 **/
		public static void deleteValuePair(RegistryKey key, String valueName)
		{
			// An empty name addresses the key's default value; passing false means a missing value
			// is not an error.
			if (valueName.Equals("@"))
				valueName = "";
			key.DeleteValue(valueName, false);
				
		}
		
		/// <summary>
		/// Removes the leaf key and then each empty parent in turn, stopping at the first key that
		/// still holds subkeys or values, so shared keys survive.
		/// </summary>
		public static void deleteKey(String keyPath) 
		{
			if (keyPath == null)
				return;
						
			RegistryKey key = getBaseKey(keyPath);						
			String[] keys = keyPath.Split(new char[]{'\\'});

			if (keys == null)
				return;
			
			// Index 0 holds the hive and index i holds the key named by keys[i], so each key can
			// be deleted through its parent.
			RegistryKey[] parentKeys = new RegistryKey[keys.Length];
			parentKeys[0] = key;
						
			int i;
			for (i = 1; i < keys.Length; i++)
			{
				if (parentKeys[i-1] == null)
				{
					// A missing step along the path means there is nothing to delete.
					break;
				}
				
				parentKeys[i] = parentKeys[i-1].OpenSubKey(keys[i], true);
			}							
						
			for (i = keys.Length-1; i > 0; i--) 
			{
				if (parentKeys[i] == null)
					break;		
				//check if any subkeys or values exist						
				if (parentKeys[i].SubKeyCount > 0 || parentKeys[i].ValueCount > 0)
					break;
				// The handle is closed before the key is deleted through its parent.
				parentKeys[i].Close();	
				parentKeys[i-1].DeleteSubKey(keys[i]);				
			}			
			// Close the handles still open: the key where the walk stopped and its parents.
			for (; i > 0; i--)
			{
				if (parentKeys[i] != null)
					parentKeys[i].Close();
			}
		}
		
		/// <summary>
		/// This is a recursive form of the same walk: it reports true when the key at this level is
		/// left empty, and the caller then deletes it.
		/// </summary>
		private static bool _deleteKey(String[] path, int idx, RegistryKey curKey) 
		{
			if (idx == path.Length) 
			{
				//check if any subkeys or values exist
				if (curKey.GetSubKeyNames().Length > 0 || curKey.GetValueNames().Length > 0)
					return false;
				return true;
			}
			else 
			{
				RegistryKey key = curKey.OpenSubKey(path[idx], true);
				bool res = _deleteKey(path, idx+1, key);
				if (res )
					curKey.DeleteSubKey(path[idx], false);
				if (curKey.GetSubKeyNames().Length > 0 || curKey.GetValueNames().Length > 0)
					return false;
				else
					return true;
			}
		}
		
		
	}
}
