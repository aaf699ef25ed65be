// Stand-in for the obfuscator attribute namespace PvLogiciels.dotNetProtector (outside code, not
// served by a registry): only the attribute the code applies, with the two members it sets. The
// obfuscator reads it at build time to leave the marked members alone; it does nothing at run time.
using System;

namespace PvLogiciels.dotNetProtector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class ObfuscationAttribute : Attribute
    {
        public bool Exclude { get; set; }
        public string Feature { get; set; }
    }
}
