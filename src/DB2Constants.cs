/*
 * Holds string constants naming the DB2 provider assembly, its public key token, its versions and
 * the toolbox tab it goes under.
 */
using System;

namespace CommonToolsRegistryComponent
{
    /// <summary>
    /// Summary description for DB2Constants.
    /// </summary>
    sealed class DB2Constants
    {
        internal const String DB2_ASSEMBLY_NAME = "IBM.Data.DB2";
        internal const String PUBLIC_KEY_TOKEN = "7c307b91aa13d208";
        internal const String DB2_ASSEMBLY_VERSION11 = "9.0.0.1";
        internal const String DB2_ASSEMBLY_VERSION20 = "9.0.0.2";
        /// <summary>
        /// CompInfo builds its assembly name from this version.
        /// </summary>
        internal const String DB2_ASSEMBLY_VERSION40 = "9.7.4.4";
        internal const String DB2_TOOLTAB_NAME = "Data";
        public DB2Constants()
        {
        }
    }
}
