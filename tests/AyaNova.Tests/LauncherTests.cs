/*
 * Runs the built Launcher.dll with dotnet from a launcher sub-folder of a temporary install
 * folder. In that install folder, shell scripts sit at the paths of pg_ctl.exe and AyaNova.exe,
 * and a browser command comes first on PATH. Run returns the launcher's whole standard output and
 * the URLs that the browser command logged. The tests check the relayed server lines, the pg_ctl
 * start and stop arguments, the browser URLs in order, and the failure messages for a missing or
 * blank config.
 */
using System.Diagnostics;
using Xunit;

namespace AyaNova.Tests;

// The launcher run from a sub-folder of an install folder, against stand-in executables that print lines.
public class LauncherTests
{
    static string Launcher => Path.Combine(AppContext.BaseDirectory, "Launcher.dll");

    static string Script(string path, string body)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, (UnixFileMode)0x1ED); // rwxr-xr-x
        return path;
    }

    static (string output, string opened) Run(string install)
    {
        var opened = Path.Combine(install, "opened.log");
        var psi = new ProcessStartInfo("dotnet", $"\"{Launcher}\"")
        {
            WorkingDirectory = Directory.CreateDirectory(Path.Combine(install, "launcher")).FullName,
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
        };
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Backend.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
        var stubs = Path.Combine(root, "stubs", "browser");
        psi.Environment["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
        psi.Environment["BROWSER_OPEN_LOG"] = opened;
        psi.Environment["AYTEST_ROOT"] = install;
        using var p = Process.Start(psi);
        // Output is read to its end before waiting, so the launcher can never block on a full
        // pipe; the wait itself is then capped at 60 s.
        var output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(60000));
        return (output, File.Exists(opened) ? File.ReadAllText(opened) : "");
    }

    [Fact]
    public void StartsDatabaseAndServerRelaysOutputAndOpensBrowserWhenReady()
    {
        var install = Directory.CreateTempSubdirectory("aylaunch").FullName;
        // Run sets AYTEST_ROOT to the install folder, which is what the expected -D path of
        // {install}/data/database below relies on.
        File.WriteAllText(Path.Combine(install, "config.json"), "{\"AYANOVA_DATA_PATH\":\"%AYTEST_ROOT%/data\"}");
        Script(Path.Combine(install, "local-postgres", "bin", "pg_ctl.exe"), $"echo \"$@\" >> \"{install}/pg_args\"");
        Script(Path.Combine(install, "AyaNova.exe"), "echo booting\necho 'BOOT: COMPLETED - SERVER OPEN'\nsleep 1\necho bye");

        var (output, opened) = Run(install);

        Assert.Contains("booting", output);
        Assert.Contains("BOOT: COMPLETED - SERVER OPEN", output);
        Assert.Contains("Postgres shut down, exiting.", output);
        Assert.Equal(new[] { "http://localhost:7575/api/v8/", "http://localhost:7575" },
            opened.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        var pgArgs = File.ReadAllText(Path.Combine(install, "pg_args"));
        Assert.Contains($"-D {install}/data/database -o -p 5432 -l {install}/data/logs/postgres.log start", pgArgs);
        Assert.EndsWith($"-D {install}/data/database stop\n", pgArgs);
    }

    [Fact]
    public void MissingOrEmptyConfigFails()
    {
        var install = Directory.CreateTempSubdirectory("aylaunch").FullName;
        Assert.Contains("FAIL: Unable to find expected configuration file", Run(install).output);
        File.WriteAllText(Path.Combine(install, "config.json"), "{\"AYANOVA_DATA_PATH\":\" \"}");
        Assert.Contains("FAIL: error getting database location", Run(install).output);
    }
}
