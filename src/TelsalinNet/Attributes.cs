/*
 * Five assembly-level attributes, each keeping its one constructor argument in a get-only
 * property. When the first link to an exported DLL is made, the bridge reads three of them: the
 * Binary bytes become the workspace (an empty array if absent), the command line is passed on, and
 * the debug value is merged into the caller's.
 */
using System;

namespace TelsalinNet
{
    // The attributes an exported workspace assembly carries.

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class TelsalinDebugAttribute : Attribute
    {
        /// <summary>
        /// ORed into the debug argument the caller gives, so it can add flags but never clear them.
        /// </summary>
        public int Debug { get; }
        public TelsalinDebugAttribute(int debug) { Debug = debug; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class TelsalinIsolationAttribute : Attribute
    {
        public int Isolation { get; }
        public TelsalinIsolationAttribute(int isolation) { Isolation = isolation; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class TelsalinCommandLineAttribute : Attribute
    {
        public string CommandLine { get; }
        public TelsalinCommandLineAttribute(string cmdline) { CommandLine = cmdline; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class TelsalinSourceFileAttribute : Attribute
    {
        public string File { get; }
        public TelsalinSourceFileAttribute(string file) { File = file; }
    }

    /// <summary>The saved workspace, embedded in the assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class BinaryAttribute : Attribute
    {
        /// <summary>
        /// Its length is passed alongside the bytes, so an absent attribute hands over zero bytes.
        /// </summary>
        public byte[] Data { get; }
        public BinaryAttribute(byte[] data) { Data = data; }
    }
}
