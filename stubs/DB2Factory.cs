// Stand-in for the IBM.Data.DB2 data provider: the factory class that its DbProviderFactories row
// names. The program only finds the row and reads the assembly's file version.
using System.Data.Common;

namespace IBM.Data.DB2
{
    public sealed class DB2Factory : DbProviderFactory
    {
    }
}
