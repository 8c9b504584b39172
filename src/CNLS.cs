/*
 * Holds one shared DB2Resource for the whole process and returns its strings by ID. The three
 * setters only take effect if they are called before the first Initialize or load call, because
 * the resource is built once and then reused. A failed lookup returns the text "UnknownID".
 */
using System.Globalization;
using System.Windows.Forms;
using CommonToolsRegistryComponent;

namespace CommonToolsRegistryComponent
{
	public class CNLS
	{
		public static DB2Resource m_resource;

		// default resource file name: db2vsnls.xml
		private static string	m_locale;
		private static string	m_localeFileName;
		private static string	m_location;

		public static void SetLocale ( string locale )
		{
			m_locale = locale;
		}

		public static void SetLocaleFileName( string fileName )
		{
			m_localeFileName = fileName;
		}

		public static void SetLocaleFileLocation( string location )
		{
			m_location = location;
		}		

		/// <summary>
		/// Without a locale, the resource uses the current culture. A locale name such as "fr-FR"
		/// is turned into a CultureInfo first.
		/// </summary>
		public static void Initialize ()
		{
			if (m_resource==null)
			{
				if(m_locale==null)
				{
					m_resource=new DB2Resource(m_localeFileName, m_location);
				}
				else
				{
					m_resource=new DB2Resource(new CultureInfo(m_locale), m_localeFileName, m_location);
				}
			}
		}

		public static string loadString ( string stringID )
		{
			if (m_resource==null)
			{
				// Initialize runs outside the try, so a resource file that cannot be opened still
				// throws to the caller.
				Initialize ();
			}
			try
			{
				return  m_resource.GetString (stringID);
			}
			catch
			{
				return "UnknownID";
			}
		}

		public static string loadString ( string stringID, string[] subStrings )
		{
			if (m_resource==null)
			{
				Initialize ();
			}
			try
			{
				return m_resource.GetString(stringID, subStrings);
			}
			catch
			{
				return "UnknownID";
			}
		}

		/// <summary>
		///  return resouce loaded to the specified control
		/// </summary>
		public static string loadStringControlText ( string stringID, Control control)	
		{
			if (m_resource==null)
			{
				Initialize ();
			}
			try
			{
				control.Text = m_resource.GetString (stringID);
			}
			catch
			{
				control.Text =  "UnknownID";
			}

			return control.Text;
		}/*end of loadStringControlText*/

	}/*end CNLS*/
}/*end CommonToolsRegistryComponent*/
