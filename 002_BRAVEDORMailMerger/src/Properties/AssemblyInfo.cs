using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Bravedor.Tests")]

namespace BRAVEDORMailMerger.Properties
{
}
