// Stands in for the step that would read the part's hidden strings from their resource. That step
// is not written: the strings stay hidden, so jy refuses, and whatever reads a hidden string
// (StringTable) cannot load.
using System;
using System.IO;

#pragma warning disable CS8981 // the name is the one that StringTable calls
internal static class ah
{
    public static Stream jy(Stream hidden) => throw new NotSupportedException("The part's hidden strings cannot be read: the step that reads them is not written.");
}
