using System;
using System.IO;

namespace WebServer
{
    public class WebServer
    {
        /// <summary>
        /// The default web root: the "WebRoot" folder beside the program.
        /// </summary>
        public static string LocalPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebRoot");
    }
}
