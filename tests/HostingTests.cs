/*
 * Checks three hosting services through the bridge's unmanaged entries. The first loads a WinForms
 * control by type name into a host container. The second adds APL compiler entries to a machine
 * configuration found through a registry file that TELSALIN_REGISTRY names. The third fills
 * apl.Metadata from type metadata. Failures are checked through null results and the text left in
 * apl.Session.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TelsalinHost;
using Xunit;

/// <summary>
/// Throws from its constructor, so loading it by name must fail and report the exception text.
/// </summary>
public class Exploding : Control
{
    public Exploding() => throw new InvalidOperationException("no control today");
}

// Jobs 20 to 22: a WinForms control hosted for an APL form (under Xvfb), APL support written
// into the ASP.NET configuration of a copy of a machine, metadata read into the interpreter.
public unsafe class HostingTests
{
    readonly Interpreter apl = new Interpreter();

    public HostingTests() => apl.Start();

    /// <summary>
    /// Asks _NetControlLoad to create the named control. The control's handle is written through
    /// inner, and the returned handle is its host container, or null when creation fails.
    /// </summary>
    tagGCHANDLE* Load(tagGCHANDLE* cache, string name, tagGCHANDLE** inner)
    {
        fixed (char* n = name)
            return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, char*, LOCALP*, tagGCHANDLE**, tagGCHANDLE*>)apl.Entry("_NetControlLoad"))(
                apl.Interfaces, cache, n, (LOCALP*)Interpreter.Alloc(8), inner);
    }

    [Fact]
    public void AButtonIsHostedByName()
    {
        ((delegate* unmanaged[Cdecl]<void>)apl.Entry("WinForms_Init"))();
        // The assembly path is given with backslashes, and the test assembly is added so that the
        // Exploding type can be found too.
        tagGCHANDLE* cache = apl.Using(typeof(Button).Assembly.Location.Replace('/', '\\') + ",TelsalinBridge.Tests.dll");
        var inner = (tagGCHANDLE**)Interpreter.Alloc(8);
        tagGCHANDLE* container = Load(cache, "System.Windows.Forms.Button", inner);
        var button = (Button)Module1.GetSavedObject(*inner);
        var host = (Control)Module1.GetSavedObject(container);
        Assert.Same(host, button.Parent);
        // A non-zero window handle shows that the host was really created.
        Assert.NotEqual(0, ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, int>)apl.Entry("WinFormsGetControlHandle"))(container));

        Assert.True(Load(cache, "Exploding", inner) == null);
        Assert.Contains("no control today", apl.Session.ToString());
    }

    [Fact]
    public void AplSupportIsWrittenIntoTheConfigurationOnce()
    {
        string machine = Path.Combine(Path.GetTempPath(), "telsalin-machine-" + Guid.NewGuid().ToString("N"));
        string config = Path.Combine(machine, "Framework64", "v2.0.50727", "config");
        Directory.CreateDirectory(config);
        // A minimal machine.config with an empty compilation element, and a registry file whose
        // InstallRoot points at the fake Framework64 folder.
        File.WriteAllText(Path.Combine(config, "machine.config"), "<configuration><system.web><compilation /></system.web></configuration>");
        File.WriteAllText(Path.Combine(machine, "registry"),
            "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\.NETFramework\\InstallRoot=" + Path.Combine(machine, "Framework64") + "/\n");
        Environment.SetEnvironmentVariable("TELSALIN_REGISTRY", Path.Combine(machine, "registry"));
        try
        {
            var add64 = (delegate* unmanaged[Cdecl]<void*, int>)apl.Entry("AddAPLSupport64");
            // A return value of 1 means the configuration was updated.
            Assert.Equal(1, add64(null));
            string once = File.ReadAllText(Path.Combine(config, "machine.config"));
            var doc = new XmlDocument();
            doc.LoadXml(once);
            // The telsalin compiler is registered for both extensions under system.web, and two
            // codedom compilers are added, without adding a debug attribute or a processModel
            // element.
            Assert.Equal(new[] { ".apl", ".dws" }, doc.SelectNodes("/configuration/system.web/compilation/compilers/compiler[@language='telsalin']/@extension").Cast<XmlNode>().Select(n => n.Value));
            Assert.Equal(2, doc.SelectNodes("/configuration/system.codedom/compilers/compiler").Count);
            Assert.Null(doc.SelectSingleNode("/configuration/system.web/compilation/@debug"));
            Assert.Null(doc.SelectSingleNode("/configuration/system.web/processModel"));
            // A second run still returns 1 but leaves the file exactly as it was, so the support
            // is added only once.
            Assert.Equal(1, add64(null));
            Assert.Equal(once, File.ReadAllText(Path.Combine(config, "machine.config")));
            Assert.Equal(0, ((delegate* unmanaged[Cdecl]<void*, int>)apl.Entry("AddAPLSupport"))(null)); // no 32-bit framework here
        }
        finally
        {
            // The variable and the fake machine are removed in finally, so later tests see
            // neither.
            Environment.SetEnvironmentVariable("TELSALIN_REGISTRY", null);
            Directory.Delete(machine, true);
        }

        char* buf = stackalloc char[300];
        // The entry copies the runtime's configuration file path into buf and returns its length.
        // A 3-character buffer is too small and yields 0.
        int n = ((delegate* unmanaged[Cdecl]<char*, int, int>)apl.Entry("GetNetConfigFile"))(buf, 300);
        Assert.Equal(System.Runtime.InteropServices.RuntimeEnvironment.SystemConfigurationFile, new string(buf, 0, n));
        Assert.Equal(0, ((delegate* unmanaged[Cdecl]<char*, int, int>)apl.Entry("GetNetConfigFile"))(buf, 3));
    }

    [Fact]
    public void MetadataIsReadIntoTheInterpreter()
    {
        var install = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, char*, int>)apl.Entry("_InstallMetaDataForType");
        int count;
        // The name is assembly-qualified. The count returned equals the entries added to
        // apl.Metadata, among them one for the type itself with a null member and kind 0, and one
        // for the method Twice.
        fixed (char* name = "Sample, TelsalinBridge.Tests")
            count = install(apl.Interfaces, name);
        Assert.Equal(apl.Metadata.Count, count);
        Assert.Contains(("Sample", "Twice", (int)MemberTypes.Method), apl.Metadata);
        Assert.Contains(("Sample", null, 0), apl.Metadata);
        fixed (char* name = "No.Such.Type")
            Assert.Equal(0, install(apl.Interfaces, name));

        // The list is cleared first, so the count that _ListAllMetaData returns can be compared
        // with the list it fills.
        apl.Metadata.Clear();
        count = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int>)apl.Entry("_ListAllMetaData"))(apl.Interfaces);
        Assert.Equal(apl.Metadata.Count, count);
        Assert.Contains(("System.String", null, 0), apl.Metadata);
    }
}
