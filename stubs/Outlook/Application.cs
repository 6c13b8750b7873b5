using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// Stand-in for Outlook's Application object (Microsoft.Office.Interop.Outlook): Outlook is a host program that
// can't be had here. Each new Application reads the calendar from a JSON file and every change writes it back,
// so a run's result can be read in that file. The file is $OUTLOOK_CALENDAR_FILE, else outlook-calendar.json in
// the current folder.
namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        internal readonly string FilePath;
        internal readonly MAPIFolder Calendar;

        public Application()
        {
            FilePath = Environment.GetEnvironmentVariable("OUTLOOK_CALENDAR_FILE");
            if (string.IsNullOrEmpty(FilePath))
                FilePath = Path.GetFullPath("outlook-calendar.json");
            Calendar = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<MAPIFolder>(File.ReadAllText(FilePath), Settings)
                : new MAPIFolder { Name = "Calendar" };
            Calendar.Attach(this, null);
        }

        public NameSpace GetNamespace(string type)
        {
            return new NameSpace(this);
        }

        internal void Write()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Calendar, Formatting.Indented, Settings));
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            DateFormatString = "yyyy-MM-dd'T'HH:mm:ss"
        };
    }

    public class NameSpace
    {
        readonly Application _app;
        internal NameSpace(Application app) { _app = app; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return _app.Calendar;
        }
    }
}
