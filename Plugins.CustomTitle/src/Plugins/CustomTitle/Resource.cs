using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Plugins.CustomTitle;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal class Resource
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal Resource() { }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager Manager
    {
        get
        {
            if (resourceMan == null)
                resourceMan = new ResourceManager(StringTable.GetString(13627), typeof(Resource).Assembly);
            return resourceMan;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    internal static string LocalizedText => Manager.GetString(StringTable.GetString(13545), resourceCulture);
}
