/*
 * Names the modes a run can take: installing, repairing, uninstalling, checking or none.
 */
using Microsoft.Win32;

namespace CommonToolsRegistryComponent
{
	internal enum ProgramMode
	{
		NONE,
		CT_INSTALL,
		REPAIR,
		CT_UNINSTALL,
		CHECK_PROVIDER,
        CHECK_VS2010INSTALLED,
        VSAI2008HELP_INSTALL,
		VSAI2010HELP_INSTALL,
        CHECKPROVIDER_ERROR
	}
}
