// Stand-in for the host's SDK: how the host finds and hands on to a part's plug-in classes.
using System;

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class that the host creates once the part's services are registered.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>What the host hands a part: the folder of its assembly and its own data folder.</summary>
    public class PluginContext
    {
        public PluginContext(string spec, string assemblyDir, string contentDir)
        {
            Spec = spec;
            AssemblyDir = assemblyDir;
            ContentDir = contentDir;
        }

        /// <summary>Names the part: its assembly's name.</summary>
        public string Spec { get; }
        public string AssemblyDir { get; }
        public string ContentDir { get; }
    }
}
