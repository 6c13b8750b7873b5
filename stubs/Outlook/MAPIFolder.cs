/*
 * Folders keep appointments and subfolders as lists serialized to the calendar file; Attach
 * relinks parent, application and items after loading.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// Stand-in for Outlook's folder objects (Microsoft.Office.Interop.Outlook MAPIFolder, Folders, Items):
// Outlook can't be had here. Collections are 1-based as in Outlook.
namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        public string Name { get; set; }
        string _description;
        public string Description { get { return _description; } set { _description = value; App?.Write(); } }
        [JsonProperty("Appointments")] internal List<AppointmentItem> ItemList = new List<AppointmentItem>();
        [JsonProperty("Subfolders")] internal List<MAPIFolder> FolderList = new List<MAPIFolder>();

        internal Application App;
        MAPIFolder _parent;

        [JsonIgnore] public string FolderPath { get { return (_parent == null ? "\\\\Personal Folders" : _parent.FolderPath) + "\\" + Name; } }
        [JsonIgnore] public Folders Folders { get { return new Folders(this); } }
        [JsonIgnore] public Items Items { get { return new Items(this); } }

        internal void Attach(Application app, MAPIFolder parent)
        {
            App = app;
            _parent = parent;
            foreach (var f in FolderList) f.Attach(app, this);
            foreach (var i in ItemList) i.Folder = this;
        }
    }

    public class Folders
    {
        readonly MAPIFolder _owner;
        internal Folders(MAPIFolder owner) { _owner = owner; }

        public int Count { get { return _owner.FolderList.Count; } }
        public MAPIFolder this[int index] { get { return _owner.FolderList[index - 1]; } }

        /// <summary>
        /// The type argument is ignored, unlike Outlook, where it sets the folder's item type.
        /// </summary>
        public MAPIFolder Add(string name, object type)
        {
            var f = new MAPIFolder { Name = name };
            _owner.FolderList.Add(f);
            f.Attach(_owner.App, _owner);
            _owner.App.Write();
            return f;
        }
    }

    public class Items
    {
        readonly MAPIFolder _owner;
        internal Items(MAPIFolder owner) { _owner = owner; }

        public int Count { get { return _owner.ItemList.Count; } }
        public object this[int index] { get { return _owner.ItemList[index - 1]; } }

        // A new item joins the folder on Save(), as in Outlook.
        public object Add(object type)
        {
            return new AppointmentItem { Folder = _owner };
        }
    }
}
