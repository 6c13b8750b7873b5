using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GZTW.AyaNova.BLL;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Data;

namespace AyaNova.PlugIn.AyaScript
{
    public class AyaScript : IAyaNovaPlugin
    {
        ResourceManager _MyResourceManager;
        /// <summary>
        /// The text table is stored in Initialize but is never read anywhere in this class.
        /// </summary>
        LocalizedTextTable myLocalizedText;

        public AyaScript() { }

        /// <summary>
        /// Name of the plugin
        /// </summary>
        public string PluginName { get { return "Script"; } }
        /// <summary>
        /// Version of the plugin as text
        /// </summary>
        public string PluginVersion { get { return "1.0.0"; } }
        /// <summary>
        /// Get text indicating author, website, version, contact info,
        /// copyright, etc.
        /// </summary>
        public string About { get { return "Script plugin by BriviVan 7/19/2008 LORVORIO LLC"; } }
        /// <summary>
        /// Get the unique ID of the plugin.  ID will be established
        /// by AyaNova team and will be unique across all plugins created
        /// by all developers
        /// </summary>
        public Guid PluginID { get { return new Guid("5B55CF75-FCA8-4ADA-90E5-CD00A92326F9"); } }
        /// <summary>
        /// 16x16 image associated with the plugin
        /// </summary>
        public Image PluginSmallIcon { get { return global::Core.ScriptResources.Script16; } }
        /// <summary>
        /// 24x24 image associated with the plugin
        /// </summary>
        public Image PluginLargeIcon { get { return global::Core.ScriptResources.Script24; } }

        /// <summary>
        /// Get/Set the Resource Manager
        /// </summary>
        public ResourceManager AyaNovaResourceManager { set { _MyResourceManager = value; } get { return _MyResourceManager; } }

        /// <summary>
        /// 
        /// Code after creation of plugin instance.  Do one-time operations here.
        /// AyaNova will call ONLY this one time when plugin instance is first created.
        /// One-time operations should be done here, NOT in the plugin class
        /// constructor above.
        /// </summary>
        /// <param name="AyaNovaVersion">string indicating the version of AyaNova that this plugin is being called by</param>
        /// <param name="localizedText">Localized text look-up table provided by AyaNova for messages to display to user</param>
        /// <returns>true if plugin successful, false if not</returns>
        public bool Initialize(Version AyaNovaVersion, LocalizedTextTable localizedText)
        {
            myLocalizedText = localizedText;
            // Scripts must load before Util.AYS is set. If loading fails, Initialize returns false
            // and AYS stays unset.
            bool bRet = Util.LoadScripts();
            if (!bRet)
            {
               MessageBox.Show("Unable to load script!  Scripting is not available");
               return false;
            }
            Util.AYS = this;
            return true;
        }

        /// <summary>
        /// Code executed by AyaNova before it shuts down.
        /// Use this do perform any final operations before
        /// the plugin instance is dereferenced and shutdown
        /// </summary>
        /// <returns>None</returns>
        public void Close()
        {
            // Clears the static back-reference so it does not outlive the host's instance of the
            // plugin.
            Util.AYS = null;
        }

        /// <summary>
        /// 
        /// Return true to indicate that your plugin wants to add menu items to the "Single object" right click
        /// menu (based on the selected AyaNova object type).  If you return true, AyaNova will call your
        /// SingleObjectMenuOptions routine when such a menu is being built
        /// 
        /// IMPORTANT:
        /// Implementing this method is important because it determines whether we
        /// have to enumerate all plugins every time a right click menu is 
        /// displayed.   Since many plugins won't implement the right-click options this function
        /// returns a boolean indicating whether we even need to check.   If the list of plugins becomes
        /// too numerous ( > 30ish?) then additional refinement may have to be done here
        /// 
        /// Remember, this is only called when the user chooses Right click "single object" menu is about to be displayed
        /// (i.e. a user has selected a single record, right-clicked it and wants to interract with it)
        /// 
        /// Important:
        /// This call will ONLY be made if your plugin is one that is matching any IAyaNovaPluginCustomerRequestHandler 
        /// interfaces defined and the user has the relevant rights to those types of objects chosen to view in the right pane
        /// 
        /// </summary>
        /// <param name="objectType">The AyaNova object type for which the right-click menu is to be displayed</param>
        /// <returns>true if plugin wants to be notified when a right-click menu on this object type is about to be displayed</returns>

        public bool SingleObjectMenuShow(RootObjectTypes objectType)
        {
            // Returns true for every type so the designer entry always appears. Per-script
            // filtering happens in SingleObjectMenuOptions.
            return true;
        }

        /// <summary>
        /// 
        /// Return true to indicate that your plugin wants to add menu items to the "Multiple object" right click
        /// menu (based on the selected AyaNova object type).  If you return true, AyaNova will call your
        /// MultipleObjectsMenuOptions routine when such a menu is being built
        /// 
        /// IMPORTANT:
        /// Implementing this method is important because it determines whether we
        /// have to enumerate all plugins every time a right click menu is 
        /// displayed.   Since many plugins won't implement the right-click options this function
        /// returns a boolean indicating whether we even need to check.   If the list of plugins becomes
        /// too numerous ( > 30ish?) then additional refinement may have to be done here
        /// 
        /// Remember, this is only called when the user chooses Right click "multiple object" menu is about to be displayed
        /// (i.e. a user has selected multiple records, right-clicked it and wants to interract with it)
        /// 
        /// Important:
        /// This call will ONLY be made if your plugin is one that is matching any IAyaNovaPluginCustomerRequestHandler 
        /// interfaces defined and the user has the relevant rights to those types of objects chosen to view in the right pane
        /// 
        /// </summary>
        /// <param name="objectType">The AyaNova object type for which the right-click menu is to be displayed</param>
        /// <returns>true if plugin wants to be notified when a right-click menu on this object type is about to be displayed</returns>
        public bool MultipleObjectsMenuShow(RootObjectTypes objectType)
        {
            return true;
        }
        /// <summary>
        /// 
        /// AyaNova is about to display a right-click "single object" menu based on the
        /// selected object type (indicated by a RootObjectTypes value)
        /// 
        /// Respond to this call only if your plugin has implemented one or more of the
        /// following interfaces:
        /// 
        /// IAyaNovaPluginCustomerRequestHandler  
        /// IAyaNovaPluginRepairtOrderHandler 
        /// IAyaNovaPluginMechanicHandler 
        /// IAyaNovaPluginPartHandler 
        /// IAyaNovaPluginAccountingHandler 
        /// IAyaNovaPluginCustomHandler
        /// 
        /// This call will ONLY be made if your plugin is one that is matching any of the above interfaces
        /// and the user has the relevant rights to those types of objects chosen to view in the right pane
        /// 
        /// Additional note:  This call  will ALWAYS be made if your plugin is a
        /// "General" plugin i.e. does not use any of the above interfaces
        /// 
        /// To add a menu item, place an "AyaNovaPluginMenuItem" entry in the List that's returned by this
        /// function that contains:
        /// 
        /// item.CommandKey
        /// item.MenuItemText
        /// item.LargeImage (24x24)
        /// item.SmallImage(16x16)
        /// 
        /// CommandKey is a unique string that identifies which menu option was chosen by
        /// the user if your plugin is called at CommandSelected() for a user initiated menu.  
        /// CommandKey can be
        //  A GUID passed from a data module for data module custom commands (i.e. forms that are
        //  defined in the database, not in code)
        //  or
        //  A plugin specified GUID identifying which right-click menu command was chosen by the user
        //  (i.e. the developer may return more than one menu item, assigning a different GUID to each
        //  so that CommandKey can be interrpeted inside the CommandSelected() call to determine exactly
        //  which user option was chosen)
        //  (THIS IS IMPLEMENTED BY SYSTEM 6 BUT NOT BY SYSTEM 5 OR EARLIER)
        //  or 
        //  Empty Guid "00000000-0000-0000-0000-000000000000" is passed in if there is only one command offered by this
        //  plugin in the menu.
        /// 
        /// 
        /// .MenuText is the string that will be displayed in the AyaNova right click menu for this menu item
        /// 
        /// If .LargeImage is specified (not null) and the menu is being displayed in large icon mode then this
        /// larger image will be used with the menu item instead of the smaller icon.  If the menu
        /// is being displayed in small icon mode then the smaller icon is used:
        ///
        /// If a large image and the menu is being displayed in small icon mode
        /// then the image is shrunk and used in small icon mode
        ///
        /// if a small image but the menu is being displayed in large icon mode
        /// then the 16x16 image does NOT scale to a 24x24 icon so no image is displayed.
        /// 
        /// 
        /// To choose custom data modules the user's rights are checked first and only
        /// thos the user has access to View are displayed
        /// 
        /// </summary>
        /// <param name="objectType">The AyaNova object type for which the right-click menu is to be displayed</param>
        /// <param name="ayaNovaObject">The AyaNova object that's selected (download via AyaNovaDBObject if any editing required)</param>
        /// <returns>List<AyaNovaPluginMenuItem> - all your menu items that you are returning to AyaNova</returns>

        public List<AyaNovaPluginMenuItem> SingleObjectMenuOptions(RootObjectTypes objectType, object ayaNovaObject)
        {
            List<AyaNovaPluginMenuItem> menuItems = new List<AyaNovaPluginMenuItem>();
            // The "<Designer>" key cannot be parsed as a Guid. The command handlers must test for
            // it before constructing a Guid from the key.
            menuItems.Add(new AyaNovaPluginMenuItem("<Designer>", "Open designer window...", global::Core.ScriptResources.Script24, global::Core.ScriptResources.Script16));
            foreach (AyaNova.PlugIn.AyaScript.Util.ScriptItem script in AyaNova.PlugIn.AyaScript.Util.ScriptList)
            {
                // Passes true to mean the single-record menu. Show decides visibility from the
                // script's menu header and its type list.
                if (!script.Show(true, objectType))
                    continue;
                // The menu key is the script's Guid as text. ExecuteScript later turns it back
                // into a Guid to find the script.
                menuItems.Add(new AyaNovaPluginMenuItem(script.ScriptID.ToString(), script.ScriptName, null, null));
            }
            return menuItems;
        }

        /// <summary>
        /// 
        /// AyaNova is about to display a right-click "multiple object" menu based on the
        /// selected object type (indicated by a RootObjectTypes value)
        /// 
        /// Respond to this call only if your plugin has implemented one or more of the
        /// following interfaces:
        /// 
        /// IAyaNovaPluginCustomerRequestHandler  
        /// IAyaNovaPluginRepairtOrderHandler 
        /// IAyaNovaPluginMechanicHandler 
        /// IAyaNovaPluginPartHandler 
        /// IAyaNovaPluginAccountingHandler 
        /// IAyaNovaPluginCustomHandler
        /// 
        /// This call will ONLY be made if your plugin is one that is matching any of the above interfaces
        /// and the user has the relevant rights to those types of objects chosen to view in the right pane
        /// 
        /// Additional note:  This call  will ALWAYS be made if your plugin is a
        /// "General" plugin i.e. does not use any of the above interfaces
        /// 
        /// To add a menu item, place an "AyaNovaPluginMenuItem" entry in the List that's returned by this
        /// function that contains:
        /// 
        /// item.CommandKey
        /// item.MenuItemText
        /// item.LargeImage (24x24)
        /// item.SmallImage(16x16)
        /// 
        /// CommandKey is a unique string that identifies which menu option was chosen by
        /// the user if your plugin is called at CommandSelected() for a user initiated menu.  
        /// CommandKey can be
        //  A GUID passed from a data module for data module custom commands (i.e. forms that are
        //  defined in the database, not in code)
        //  or
        //  A plugin specified GUID identifying which right-click menu command was chosen by the user
        //  (i.e. the developer may return more than one menu item, assigning a different GUID to each
        //  so that CommandKey can be interrpeted inside the CommandSelected() call to determine exactly
        //  which user option was chosen)
        //  (THIS IS IMPLEMENTED BY SYSTEM 6 BUT NOT BY SYSTEM 5 OR EARLIER)
        //  or 
        //  Empty Guid "00000000-0000-0000-0000-000000000000" is passed in if there is only one command offered by this
        //  plugin in the menu.
        /// 
        /// 
        /// .MenuText is the string that will be displayed in the AyaNova right click menu for this menu item
        /// 
        /// If .LargeImage is specified (not null) and the menu is being displayed in large icon mode then this
        /// larger image will be used with the menu item instead of the smaller icon.  If the menu
        /// is being displayed in small icon mode then the smaller icon is used:
        ///
        /// If a large image and the menu is being displayed in small icon mode
        /// then the image is shrunk and used in small icon mode
        ///
        /// if a small image but the menu is being displayed in large icon mode
        /// then the 16x16 image does NOT scale to a 24x24 icon so no image is displayed.
        /// 
        /// 
        /// To choose custom data modules the user's rights are checked first and only
        /// thos the user has access to are displayed
        /// 
        /// </summary>
        /// <param name="objectType">The AyaNova object type for which the right-click menu is to be displayed</param>

        public List<AyaNovaPluginMenuItem> MultipleObjectsMenuOptions(RootObjectTypes objectType)
        {
            List<AyaNovaPluginMenuItem> menuItems = new List<AyaNovaPluginMenuItem>();
            menuItems.Add(new AyaNovaPluginMenuItem("<Designer>", "Open designer window...", global::Core.ScriptResources.Script24, global::Core.ScriptResources.Script16));
            foreach (AyaNova.PlugIn.AyaScript.Util.ScriptItem script in AyaNova.PlugIn.AyaScript.Util.ScriptList)
            {
                // Passes false to mean the list menu.
                if (!script.Show(false, objectType))
                    continue;
                menuItems.Add(new AyaNovaPluginMenuItem(script.ScriptID.ToString(), script.ScriptName, null, null));
            }
            return menuItems;
        }
        /// <summary>
        /// AyaNova is telling your plugin that the user has selected a
        /// command from a multi-selection record list right click menu and is supplying
        /// the commandKey that was used initially when the command was added to the
        /// menu as well as a list of the record ID's that the list is showing (which
        /// may be different than what the drill-down data providers would return
        /// for multi-object view) 
        /// </summary>
        /// <param name="commandKey">A string
        /// which was indicated by the system originally (i.e. the Guid from the data module for
        /// a custom command or some other command the plugin assigned) which indicates
        /// to the plugin which command was triggered</param>
        /// <param name="objectType">A RootObjectType enumeration indicating what type of object
        /// is selected (Customer, Mechanic, WorkOrder etc...)</param>
        /// 
        /// <param name="objectIDList"> The list of ID's that were being shown in the list when
        /// the command was selected</param>
        /// <param name="listObject">Whatever object was passed in the call to LoadListFromServerWithCustomSearch that the plugin may use</param>
        /// <returns>true if AyaNova should continue closing down after all
        /// plugin commands are handled or false if AyaNova should remain open</returns>
        public bool CommandSelectedForList(string commandKey, RootObjectTypes objectType, List<Guid> objectIDList, object listObject)
        {
            // Must run before new Guid(commandKey), which would throw on this key.
            if (commandKey == "<Designer>")
            {
                ScriptDesigner sforded = new ScriptDesigner();
                sforded.ShowDialog();
                sforded.Dispose();
                return true;
            }
            // On a list, the host's list object is passed as the script's object, along with the
            // IDs of the rows shown.
            AyaNova.PlugIn.AyaScript.Util.ExecuteScript(new Guid(commandKey), true, objectType, listObject, objectIDList);
            return true;
        }


        /// <summary>
        /// Opens the designer or runs the chosen script for the selected object
        /// </summary>
        /// <param name="commandKey">A string
        /// which was indicated by the system originally (i.e. the Guid from the data module for
        /// a custom command or some other command the plugin assigned) which indicates
        /// to the plugin which command was triggered</param>
        /// <param name="objectType">A RootObjectType enumeration indicating what type of object
        /// is selected (Customer, Mechanic, WorkOrder etc...)</param>
        /// <param name="ayaNovaObject">A basic AyaNova object passed to the plugin</param>
        public void CommandSelectedForSingleObject(string commandKey, RootObjectTypes objectType, object ayaNovaObject)
        {

            if (commandKey == "<Designer>")
            {
                ScriptDesigner sforded = new ScriptDesigner();
                sforded.ShowDialog();
                sforded.Dispose();
                return;
            }

            // For a single record, an empty ID list is passed so scripts never receive null for
            // it.
            AyaNova.PlugIn.AyaScript.Util.ExecuteScript(new Guid(commandKey), false, objectType, ayaNovaObject, new List<Guid>());
        }
    }
    /// <summary>
    /// Static store of loaded scripts and helpers that parse script headers and run scripts. All
    /// state is shared across the process.
    /// </summary>
    public class Util
    {
        private static List<ScriptItem> _SL = null;

        /// <summary>
        /// Reads a "//Script Name:" header line, ignoring case. The match needs "\r\n" after the
        /// value, so a header on the last line without a newline, or with bare "\n" line endings,
        /// yields an empty name.
        /// </summary>
        public static System.Text.RegularExpressions.Regex rxName =
        new System.Text.RegularExpressions.Regex(@"(?:^//)\s*(?:Script)\s*(?:Name:)(.*)\r\n", System.Text.RegularExpressions.RegexOptions.Compiled
        | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);

        /// <summary>
        /// Reads "//Menu Outside:". Show recognises the values All, Single, SingleRow and List.
        /// </summary>
        public static System.Text.RegularExpressions.Regex rxShowInMenuFor =
        new System.Text.RegularExpressions.Regex(@"(?:^//)\s*(?:Menu)\s*(?:Outside:)(.*)\r\n", System.Text.RegularExpressions.RegexOptions.Compiled
        | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);

        /// <summary>
        /// Reads "//Types:" as a comma-separated list of RootObjectTypes names.
        /// </summary>
        public static System.Text.RegularExpressions.Regex rxHandlesAyaNovaTypes =
        new System.Text.RegularExpressions.Regex(@"(?:^//)\s*(?:Types:)(.*)\r\n", System.Text.RegularExpressions.RegexOptions.Compiled
        | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);

        /// <summary>
        /// Empty until LoadScripts runs. WriteScripts depends on that call having happened first.
        /// </summary>
        private static string sXMLScriptStore = "";
        public static AyaScript AYS { get { return _AYS; } set { _AYS = value; } }
        private static AyaScript _AYS;



        public static List<ScriptItem> ScriptList
        {
            get
            {
                if (_SL == null)
                    _SL = new List<ScriptItem>();
                return _SL;
            }
        }



        public static bool LoadScripts()
        {
            // The store file sits beside the plugin assembly.
            sXMLScriptStore = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\ScriptStoreV2.xml";


            DataTable dt = new DataTable("SCRIPTS");
            if (File.Exists(sXMLScriptStore))
            {
                try
                {
                    dt.ReadXml(sXMLScriptStore);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error loading script store from " + sXMLScriptStore + ":" + e.Message);
                    return false;
                }
            }
            else
            {
                try
                {
                    //Create the file
                    DataColumn dc = dt.Columns.Add("SCRIPT", typeof(string));
                    // On first run, writes an empty table with its schema so later ReadXml calls
                    // know the SCRIPT column.
                    dt.WriteXml(sXMLScriptStore, XmlWriteMode.WriteSchema);
                }
                catch (Exception e)
                {
                    DialogResult dr = MessageBox.Show("Error creating script store at " + sXMLScriptStore + ":" + e.Message);
                    return false;
                }
            }
            // A reload replaces the list wholesale. Every ScriptItem gets a new random Guid, so
            // IDs do not persist across loads.
            ScriptList.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                // Only column 0 holds data. The name, menu and types are all re-derived from the
                // text.
                ScriptList.Add(new ScriptItem(dr[0].ToString()));
            }
            return true;


        }

        /// <summary>
        /// Rewrites the whole store from memory. It is the only step that persists SaveScript and
        /// DeleteScript.
        /// </summary>
        public static void WriteScripts()
        {
            DataTable dt = new DataTable("SCRIPTS");
            DataColumn dc = dt.Columns.Add("SCRIPT", typeof(string));
            foreach (ScriptItem sc in ScriptList)
            {
                DataRow dr = dt.NewRow();
                dr[0] = sc.ScriptText;
                dt.Rows.Add(dr);
            }
            dt.WriteXml(sXMLScriptStore, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Replaces any script with the same ID, or adds a new one. The replacement goes to the end
        /// of the list, so menu order changes.
        /// </summary>
        public static void SaveScript(string sScript, Guid ID)
        {
            ScriptItem it = new ScriptItem(sScript);
            it.ScriptID = ID;
            DeleteScript(it.ScriptID);
            ScriptList.Add(it);

        }
        public static void DeleteScript(Guid scriptID)
        {
            for (int i = 0; i < ScriptList.Count; i++)
            {
                if (ScriptList[i].ScriptID == scriptID)
                {
                    ScriptList.RemoveAt(i);
                    // Stops after the first match. IDs are expected to be unique.
                    return;
                }
            }
        }
        public static string GetScript(string sName)
        {
            foreach (ScriptItem si in ScriptList)
            {
                // The first case-insensitive name match wins. Duplicate names cannot be reached
                // here.
                if (si.ScriptName.Equals(sName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return si.ScriptText;
                }
            }
            // When nothing matches, returns a comment line rather than null, so callers always get
            // compilable text.
            return "//Script: \"" + sName + "\" Not Found!";
        }

        public static string GetScript(Guid ID)
        {
            foreach (ScriptItem si in ScriptList)
            {
                if (si.ScriptID == ID)
                {
                    return si.ScriptText;
                }
            }
            return "//Script: \"" + ID.ToString() + "\" Not Found!";
        }

        public static void ExecuteScript(Guid ID, bool IsList, RootObjectTypes objectType, object ayaNovaObject, List<Guid> objectIDList)
        {
            string sScript = "";
            foreach (ScriptItem si in ScriptList)
            {
                if (si.ScriptID == ID)
                {
                    sScript = si.ScriptText;
                    break;
                }
            }

            // If the ID is not found, the text stays empty and this same message is shown. The
            // check is an exact text match, so any change in spacing or parameter names rejects
            // the script.
            if (!sScript.Contains("public void Execute(bool IsList, RootObjectTypes objectType, object ayaNovaObject, List<Guid> objectIDList)"))
            {
                DialogResult dr = MessageBox.Show("This script is not executable in this context, because it doesnt contain the standard entry point method.");
                return;
            }

            // Null is replaced with DBNull.Value before the call, so scripts receive DBNull rather
            // than null for a missing object.
            if (ayaNovaObject == null)
                ayaNovaObject = DBNull.Value;

            try
            {
                // Compiles on every run. Errors from compiling or from inside the script both end
                // in the message box below.
                CSScriptLibrary.AsmHelper cs = new CSScriptLibrary.AsmHelper(CSScriptLibrary.CSScript.LoadMethod(Util.BuildCode(sScript), new string[0]));
                // The script must declare a class named MainClass with this Execute method.
                object res = cs.Invoke("MainClass.Execute", IsList, objectType, ayaNovaObject, objectIDList);
            }
            catch (Exception e)
            {
                DialogResult dr = MessageBox.Show("Error executing script: " + e.Message);
            }
        }

        /// <summary>
        /// Prepends the standard using directives unless the script already contains them. Lines
        /// are joined with no separators, which is valid C#.
        /// </summary>
        static string BuildCode(string code)
        {

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (!code.Contains("using System;"))
                sb.Append(@"using System;");
            if (!code.Contains("using System.Collections.Generic;"))
                sb.Append(@"using System.Collections.Generic;");
            if (!code.Contains("using System.Windows.Forms;"))
                sb.Append(@"using System.Windows.Forms;");
            if (!code.Contains("using GZTW.AyaNova.BLL;"))
                sb.Append(@"using GZTW.AyaNova.BLL;");
            if (!code.Contains("using System.Data;"))
                sb.Append(@"using System.Data;");
            if (!code.Contains("using System.Data.SqlClient;"))
                sb.Append(@"using System.Data.SqlClient;");
            if (!code.Contains(global::Core.StringTable.GetString(1564)))
                sb.Append(global::Core.StringTable.GetString(1627));

            sb.Append(code);
            return sb.ToString();
        }

        [Serializable]
        public class ScriptItem
        {
            private string _ScriptText;
            private string _ScriptName;
            private Guid _ScriptID;
            private string _ScriptShowInMenuFor;
            private List<RootObjectTypes> _ScriptHandlesTypes;


            /// <summary>
            /// Unnamed scripts get a timestamped name. A missing menu header defaults to "All".
            /// </summary>
            public ScriptItem(string Script)
            {
                ScriptText = Script;
                ScriptName = Util.rxName.Match(Script).Groups[1].Value;
                if (string.IsNullOrEmpty(ScriptName))
                    ScriptName = "Unknown script: " + DateTime.Now.ToString();
                ScriptShowInMenuFor = Util.rxShowInMenuFor.Match(Script).Groups[1].Value;
                if (string.IsNullOrEmpty(ScriptShowInMenuFor))
                    ScriptShowInMenuFor = "All";
                ScriptID = Guid.NewGuid();

                ScriptHandlesTypes = new List<RootObjectTypes>();
                List<string> sTypes = Util.rxHandlesAyaNovaTypes.Match(Script).Groups[1].Value.Replace(" ", "").Split(',').ToList<string>();
                // Split always returns at least one element, so this count is never zero. A
                // missing header gives a single empty string, which fails to parse, leaving the
                // type list empty.
                if (sTypes.Count == 0)
                {
                    sTypes = new List<string>(new string[] { "User", "Mechanic", "Reminder", "WorkOrder", "Customer", "AccountingBatch", "ContractTemplate", "Contract", "EmailDefinition", "Quote", "PM", "Project", "ProjectTemplate", "Event", "WarrantyTemplate" });
                }
                foreach (string s in sTypes)
                {
                    try
                    {
                        // Names that are not valid enum values are skipped silently.
                        ScriptHandlesTypes.Add((RootObjectTypes)Enum.Parse(typeof(RootObjectTypes), s, true));
                    }
                    catch { }
                }

            }

            public bool Show(bool bFromSingle, RootObjectTypes oType)
            {
                if (ScriptShowInMenuFor.Equals("All", StringComparison.CurrentCultureIgnoreCase))
                    return true;
                // "Single" only matches when the type is the enum default, and it does this for
                // both menus.
                if (ScriptShowInMenuFor.Equals("Single", StringComparison.CurrentCultureIgnoreCase) && oType == default(RootObjectTypes))
                    return true;
                if (bFromSingle)
                {
                    if (!ScriptShowInMenuFor.Equals("SingleRow", StringComparison.CurrentCultureIgnoreCase))
                        return false;
                }
                else
                {
                    if (!ScriptShowInMenuFor.Equals("List", StringComparison.CurrentCultureIgnoreCase))
                        return false;
                }
                // For SingleRow and List scripts, the object type must also be in the script's
                // type list.
                if (ScriptHandlesTypes.Contains(oType))
                    return true;
                return false;
            }

            public String ScriptText
            {
                get { return _ScriptText; }
                set { _ScriptText = value; }
            }
            public String ScriptName
            {
                get { return _ScriptName; }
                set { _ScriptName = value; }
            }
            public Guid ScriptID
            {
                get { return _ScriptID; }
                set { _ScriptID = value; }
            }
            public String ScriptShowInMenuFor
            {
                get { return _ScriptShowInMenuFor; }
                set { _ScriptShowInMenuFor = value; }
            }
            public List<RootObjectTypes> ScriptHandlesTypes
            {
                get { return _ScriptHandlesTypes; }
                set { _ScriptHandlesTypes = value; }
            }

        }

    }


}
