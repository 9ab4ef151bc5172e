/*
 * Tests drive Program.exe from outside. Each test builds a temp folder holding mysite/htdocs with
 * two files and runs the exe with mysite as its working directory. It then reads the zip left at
 * htdocs/distro/mysite.zip, sorting entry names ordinally so the order they were written in
 * doesn't matter. xUnit creates a new instance for each test, so the constructor and Dispose give
 * every test a fresh tree and delete it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

// Runs the built Program.exe under Mono, as a user does, inside a site folder made for each test.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// Four ".." steps climb from the test output folder to the repository root, so the Debug net48
    /// build must exist first.
    /// </summary>
    static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "bin", "Debug", "net48", "Program.exe");

    readonly string root = Directory.CreateTempSubdirectory().FullName;
    readonly string site;
    string output = "";

    public ProgramTests()
    {
        site = Path.Combine(root, "mysite");
        Directory.CreateDirectory(Path.Combine(site, "htdocs", "css"));
        File.WriteAllText(Path.Combine(site, "htdocs", "index.html"), "<html></html>");
        File.WriteAllText(Path.Combine(site, "htdocs", "css", "site.css"), "body {}");
    }

    public void Dispose() => Directory.Delete(root, true);

    int Run()
    {
        var start = new ProcessStartInfo("mono", Exe) { WorkingDirectory = site, RedirectStandardOutput = true };
        start.Environment["MONO_IOMAP"] = "all";
        using var process = Process.Start(start)!;
        // Reading stdout before WaitForExit keeps a full pipe buffer from stalling the child.
        output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return process.ExitCode;
    }

    string[] Entries()
    {
        using var zip = ZipFile.OpenRead(Path.Combine(site, "htdocs", "distro", "mysite.zip"));
        return zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void PackagesSite()
    {
        Assert.Equal(0, Run());
        Assert.Equal(new[] { "mysite/htdocs/css/site.css", "mysite/htdocs/index.html" }, Entries());
        Assert.False(File.Exists(site + ".zip"));
    }

    [Fact]
    public void PackagesSiteAgain()
    {
        Assert.Equal(0, Run());
        File.WriteAllText(Path.Combine(site, "htdocs", "about.html"), "<html></html>");
        // The first run's zip inside distro and this stale zip beside the site check that a rerun
        // leaves out its old output.
        File.WriteAllText(site + ".zip", "stale");
        Assert.Equal(0, Run());
        var entries = Entries();
        Assert.Contains("mysite/htdocs/about.html", entries);
        Assert.DoesNotContain(entries, e => e.StartsWith("mysite/htdocs/distro/"));
        Assert.False(File.Exists(site + ".zip"));
    }

    [Fact]
    public void FailureExitsWithOne()
    {
        // A file named distro is in the way of the output folder, which should make the run exit
        // with 1 and print an IOException.
        File.WriteAllText(Path.Combine(site, "htdocs", "distro"), "not a folder");
        Assert.Equal(1, Run());
        Assert.Contains("IOException", output);
    }
}
