using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

#nullable disable
#pragma warning disable


internal class Program
{
    private static void Main(string[] args)
    {

        //cancel ctrl-c so we can control shutdown of the database which is run as a child process
        Console.TreatControlCAsInput = true;

        // Prints the launcher's own version constant, which is separate from the server
        // executable's version.
        Console.WriteLine("AyaNova server launcher " + AyaNovaVersion.VersionString);

        //Locate paths

        string programDirectory = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), ".."));

        //config file check
        var ayaNovaAppDataConfigFile = Path.Combine(programDirectory, "config.json");
        if (!File.Exists(ayaNovaAppDataConfigFile))
        {
            //config file not found
            Console.WriteLine($"FAIL: Unable to find expected configuration file: '{ayaNovaAppDataConfigFile}'");
            return;
        }

        //read config file
        var fileStr = File.ReadAllText(ayaNovaAppDataConfigFile);
        if (String.IsNullOrWhiteSpace(fileStr))
        {
            //config file is empty - don't think we ever would get this one
            Console.WriteLine($"FAIL: empty configuration file: '{ayaNovaAppDataConfigFile}'");
            return;
        }

        //Find data path AYANOVA_DATA_PATH config property to locate database file
        string ayaNovadataFilesDirectory = null;
        try
        {
            var result = JsonDocument.Parse(fileStr).RootElement.GetProperty("AYANOVA_DATA_PATH");
            ayaNovadataFilesDirectory = result.GetString();

            // An empty or whitespace path would send the database and its log to the current
            // directory, so it is rejected here.
            if (ayaNovadataFilesDirectory == null || string.IsNullOrWhiteSpace(ayaNovadataFilesDirectory))
            {
                throw new ArgumentNullException("AYANOVA_DATA_PATH configuration property is empty or missing but required to locate database");
            }

            // Allows the configured path to contain environment variables; an unknown variable is
            // left as written.
            ayaNovadataFilesDirectory = Environment.ExpandEnvironmentVariables(ayaNovadataFilesDirectory);

        }
        catch (Exception ex)
        {
            Console.WriteLine($"FAIL: error getting database location from configuration file: '{ayaNovaAppDataConfigFile}'\nError was {ex.Message}");
            return;
        }

        var postgresProcess = new Process();
        var startInfoPg = new ProcessStartInfo(Path.Combine(programDirectory, "local-postgres", "bin", "pg_ctl.exe"));
        // Passes the database folder, port 5432 and log file under the data path to pg_ctl, then
        // starts the database.
        startInfoPg.Arguments = $"-D \"{Path.Combine(ayaNovadataFilesDirectory, "database")}\" -o \"-p {"5432"}\" -l \"{Path.Combine(ayaNovadataFilesDirectory, "logs", "postgres.log")}\" start";
        startInfoPg.WorkingDirectory = Path.Combine(programDirectory, "local-postgres", "bin"); ;
        startInfoPg.UseShellExecute = false;
        // Standard input is redirected so it can be closed at shutdown.
        startInfoPg.RedirectStandardInput = true;
        postgresProcess.StartInfo = startInfoPg;

        postgresProcess.Start();

        //Launch ayanova
        Process ayanovaInstance = new Process();
        ProcessStartInfo startInfoAyanova = new ProcessStartInfo(Path.Combine(programDirectory, "AyaNova.exe"));
        startInfoAyanova.WorkingDirectory = programDirectory;
        startInfoAyanova.UseShellExecute = false;
        startInfoAyanova.RedirectStandardOutput = true;
        ayanovaInstance.StartInfo = startInfoAyanova;
        ayanovaInstance.OutputDataReceived += new DataReceivedEventHandler(WriteOutputMessageHandler);
        ayanovaInstance.Start();
        // Reading begins only after Start; output lines arrive on another thread through the
        // handler.
        ayanovaInstance.BeginOutputReadLine();

        // Wait for the ayanova process to exit.
        // The launcher process will only exit when ayanova is not running for whatever reason
        if (ayanovaInstance != null)
        {
            // Blocks until the server exits; Ctrl-C is read as input, so it does not end the
            // launcher before this.
            ayanovaInstance.WaitForExit();
        }

        //Need to close postgres down otherwise if one restarts the system it will be locked and can't be restarted.
        if (postgresProcess != null)
        {
            Console.WriteLine("Shutting down Postgres database server...");
            // Closing standard input comes before waiting for the database process to exit.
            postgresProcess.StandardInput.Close();
            postgresProcess.WaitForExit();
            // pg_ctl start leaves the server running in the background, so it is stopped through pg_ctl.
            var stopInfoPg = new ProcessStartInfo(startInfoPg.FileName);
            stopInfoPg.Arguments = $"-D \"{Path.Combine(ayaNovadataFilesDirectory, "database")}\" stop";
            stopInfoPg.WorkingDirectory = startInfoPg.WorkingDirectory;
            stopInfoPg.UseShellExecute = false;
            using (var stopPg = Process.Start(stopInfoPg))
            {
                stopPg.WaitForExit();
            }
            Console.WriteLine("Postgres shut down, exiting.");
        }
        return;
    }


    /// <summary>
    /// Echoes each server line; a null line marks the end of the stream and is printed as an empty
    /// line.
    /// </summary>
    internal static void WriteOutputMessageHandler(Object sendingProcess, DataReceivedEventArgs outLine)
    {
        // Collect the output data.
        Console.WriteLine(outLine.Data ?? "");
        //Look for the message that indicates everything is started apparently
        if ((outLine.Data != null && outLine.Data.Contains("COMPLETED - SERVER OPEN")))
        {
            //open browser on the client and the api
            Process.Start(new ProcessStartInfo
            {
                FileName = "http://localhost:7575/api/v8/",
                UseShellExecute = true
            });

            // Both the API and client addresses open every time the ready marker appears.
            Process.Start(new ProcessStartInfo
            {
                FileName = "http://localhost:7575",
                UseShellExecute = true
            });
        }
    } //eom
}

internal static class AyaNovaVersion
{
    public const string VersionString = "8.1.3";
    public const string FullNameAndVersion = "AyaNova server " + VersionString;
}
