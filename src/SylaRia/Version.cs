/*
 * Reads the executing assembly's version as text for each instance; sTermVersion starts null.
 */
using System;
using System.Reflection;

namespace SylaRia
{
    internal class Version
    {
        internal string sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        internal string sTermVersion;
        public Version() { }
    }
}
