using System;
using System.Reflection;
using System.Resources;

namespace Bravedor.Shared.Localization
{
    /// <summary>
    /// Resource manager for the resources of a type, or of a base name in an assembly.
    /// </summary>
    public class BravedorResourceManager : ResourceManager
    {
        public BravedorResourceManager(Type resourceSource) : base(resourceSource) { }

        public BravedorResourceManager(string baseName, Assembly assembly) : base(baseName, assembly) { }
    }
}
