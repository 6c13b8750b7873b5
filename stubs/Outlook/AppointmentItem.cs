/*
 * Appointments and their user properties are kept as plain lists inside the folder objects that
 * the calendar file holds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// Stand-in for Outlook's AppointmentItem and UserProperties (Microsoft.Office.Interop.Outlook): Outlook can't be
// had here. Save() and Delete() write the calendar file.
namespace Microsoft.Office.Interop.Outlook
{
    public class AppointmentItem
    {
        public string EntryID { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Body { get; set; }
        public OlBusyStatus BusyStatus { get; set; }
        public bool ReminderSet { get; set; }
        [JsonProperty("UserProperties")] internal List<UserProperty> PropertyList = new List<UserProperty>();
        internal MAPIFolder Folder;

        [JsonIgnore] public UserProperties UserProperties { get { return new UserProperties(this); } }

        public void Save()
        {
            if (string.IsNullOrEmpty(EntryID))
            {
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
                Folder.ItemList.Add(this);
            }
            Folder.App.Write();
        }

        public void Delete()
        {
            Folder.ItemList.Remove(this);
            Folder.App.Write();
        }
    }

    public class UserProperties
    {
        readonly AppointmentItem _item;
        internal UserProperties(AppointmentItem item) { _item = item; }

        public int Count { get { return _item.PropertyList.Count; } }

        // null when the item has no property of that name, as in Outlook.
        public UserProperty this[string name] { get { return _item.PropertyList.Find(p => p.Name == name); } }

        /// <summary>
        /// Type and addToFolderFields are ignored, unlike Outlook, which uses the type.
        /// </summary>
        public UserProperty Add(string name, OlUserPropertyType type, bool addToFolderFields)
        {
            var p = new UserProperty { Name = name };
            _item.PropertyList.Add(p);
            return p;
        }
    }

    public class UserProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
