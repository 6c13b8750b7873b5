/*
 * Hooks an export command into the AyaNova host through IAyaNovaPlugin, using a fixed build
 * timestamp for licensing. Initialize stores the localized text table and sets the static
 * PluginAllowed flag from the build time. It also rejects hosts below major version 7. The
 * multi-select menu then offers one command, unless that flag is false. Choosing it passes the
 * host's list object to DoAccess_Click. That method fills a DataSet with ExportDatasetAdapter,
 * tidies the columns and copies each table into an Infragistics workbook in Excel 97-2003 format.
 * It then saves the workbook where the user chooses.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using GZTW.AyaNova.BLL;
using AyaNova.PlugIn;
using System.Reflection;
using AyaNova.Plugin.ExportToExcel;
using CSLA;

#endregion

namespace AyaNova.PlugIn.ExportToExcel
{
    /// <summary>
    /// This build timestamp is handed to the AyaBizUtils licensing calls in Initialize.
    /// </summary>
    public static class Timestamp
    {
        public static DateTime BuildAt
        {
            get
            {
                // The value is built from a fixed tick count, so it is the same on every run and
                // changes only when this constant is edited.
                return new DateTime(638053345319318742);
            }
        }
        public static string TimeStampedBy
        {
            get
            {
                return "Sample Builder";
            }
        }
    }
}

namespace ExportToExcel.Internal
{
    internal class ExportToExcelPlugin : IAyaNovaPlugin
    {
        #region Defenition

        #region Private Variables

        /// <summary>
        /// The flag is static, so the licensing result from Initialize is shared by every instance
        /// and read later by ValidatePlugin. It stays false until Initialize sets it.
        /// </summary>
        private static bool PluginAllowed = false;

        private System.Resources.ResourceManager _resourceManager;

        private LocalizedTextTable _localizedText;

        #endregion

        #region Interface Members

        public ExportToExcelPlugin()
        {
        }

        public string PluginName
        {
            get
            {
                // This name is the key passed to the AyaBizUtils licensing and subscription calls
                // in Initialize.
                return "Work Day Sitting Hours";
            }
        }

        public string PluginVersion
        {
            get
            {
                return "Ver. 7.4.8885";
            }
        }

        public string About
        {
            get
            {
                
                return "Copyright 2013 Sample Builder and Contoso Services.\nNot for use or distribution without prior expressed consent.";
            }
        }

        public Guid PluginID
        {
            get
            {
                // A new Guid is parsed from the same constant on every call, so the reported ID is
                // stable.
                return new Guid("{EA8F1784-4961-4769-B16B-CDE57D5020CC}");
            }
        }

        public System.Drawing.Image PluginSmallIcon
        {
            get
            {
                return PluginResources.ExportToExcel16;
            }
        }

        public System.Drawing.Image PluginLargeIcon
        {
            get
            {
                return PluginResources.ExportToExcel32;
            }
        }


        public System.Resources.ResourceManager AyaNovaResourceManager
        {
            get
            {
                return _resourceManager;
                
            }
            set
            {
                _resourceManager = value;
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// This shows the expiry message and returns false whenever Initialize left PluginAllowed
        /// false, which makes MultipleObjectsMenuOptions return no items.
        /// </summary>
        private bool ValidatePlugin()
        {
            if (!PluginAllowed)
            {
                ShowError("Your license for this plug-in has expired.",
                    "Plugin Expired");

                return false;
            }
            return true;
        }

        private void ShowError(string message, string caption)
        {
            System.Windows.Forms.DialogResult dr = MessageBox.Show(message,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }
        #endregion

        #region IAyaNovaPlugin Members

        /// <summary>
        /// Called to initialize the plugin
        /// </summary>
        /// <param name="AyaNovaVersion"></param>
        /// <param name="localizedText"></param>
        /// <returns>Returns True if initialization was successful</returns>
        public bool Initialize(Version AyaNovaVersion, LocalizedTextTable localizedText)
        {
            // The table is stored first, so the export can still localize its file name even when
            // the checks below fail.
            _localizedText = localizedText;
            PluginAllowed = AyaBizUtils.PluginAllowed(PluginName, AyaNova.PlugIn.ExportToExcel.Timestamp.BuildAt);
            // A disallowed plugin fails Initialize here only when it is also too new for the
            // subscription. Otherwise it goes on to the version check and is blocked later, at
            // menu time, by ValidatePlugin.
            if (PluginAllowed == false)
            {
                if (AyaBizUtils.PluginTooNew(PluginName, AyaNova.PlugIn.ExportToExcel.Timestamp.BuildAt))
                {
                    System.Windows.Forms.DialogResult dr = MessageBox.Show(
                            "This plugin was built "
                            + AyaNova.PlugIn.ExportToExcel.Timestamp.BuildAt.ToString()
                            + ", subscription date "
                            + AyaBizUtils.PluginSubscriptionDate(this.PluginName).ToString()
                            + "\nPlugin too new"
                                );
                    return false;
                }
            }
            //Check AyaNova version compatibility
            if (AyaNovaVersion.Major < 7)
            {
                // A host at 6.8 has Major 6 and is rejected; any 7.x or later host passes.
                MessageBox.Show("Version 7 only");
                return false;
            }

            return true;
        }

        public void Close()
        {
            //Nothing to do really , but could
        }

        public bool SingleObjectMenuShow(RootObjectTypes objectType)
        {
            // Returning false keeps the plugin off single-object menus; SingleObjectMenuOptions
            // and CommandSelectedForSingleObject do nothing either.
            return false;
        }

        /// <summary>
        /// Determines whether or not the plugin appears on the list of plugins in AyaNova
        /// when the user selects multiple items, and, for example, right-clicks on one of them but not directly on the text.
        /// Caution must be used if returning True as some dynamically created controls or forms might 
        /// discard the CommandSelectedForList method call.
        /// </summary>
        public bool MultipleObjectsMenuShow(RootObjectTypes objectType)
        {
            // Every list type except schedule markers shows the menu; the license check happens
            // afterwards, in MultipleObjectsMenuOptions.
            switch (objectType)
            {
                 case RootObjectTypes.ScheduleMarker:
                return false;
            }

            return true;
        }
      

        public List<AyaNovaPluginMenuItem> SingleObjectMenuOptions(RootObjectTypes objectType, object ayaNovaObject)
        {
            return null;
        }

        public List<AyaNovaPluginMenuItem> MultipleObjectsMenuOptions(RootObjectTypes objectType)
        {
            if (!ValidatePlugin())
                return null;

            // A Nothing object type gets no menu items, even with a valid license.
            if (objectType == RootObjectTypes.Nothing)
                return null;

            List <AyaNovaPluginMenuItem> items = new List<AyaNovaPluginMenuItem>();
            // The single item uses the same text for both labels and no images.
            items.Add(new AyaNovaPluginMenuItem("Calculate sitting hours for Work Days", "Calculate sitting hours for Work Days", (Image)null, (Image)null));
            return items;
        }


        /// <summary>
        /// A selection of objects has had their context menu invoked on them and the user has chosen
        /// a command from the list generated by the <see cref="MultipleObjectsMenuOptions"/> method.
        /// </summary>
        public bool CommandSelectedForList(string commandKey, RootObjectTypes objectType, System.Collections.Generic.List<System.Guid> objectIDList, object listObject)
        {
            // The command key and object type are ignored, so any command from this plugin runs
            // the export. The host's list object is the data source, and the ID list goes along to
            // the adapter.
            DoAccess_Click(listObject, objectIDList);


            return false;
        }

        /// <summary>
        /// A an object has had its context menu invoked on it and the user has chosen
        /// a command from the list generated by the <see cref="SingleObjectMenuOptions"/> method.
        /// </summary>
        public void CommandSelectedForSingleObject(string commandKey, RootObjectTypes objectType, object ayaNovaObject)
        {
            return;
            
        }

        #endregion


        private void DoAccess_Click(object sender, System.Collections.Generic.List<System.Guid> SelectedItems)
        {
            //In this example, create a dataset and then fill in datatables and then export the dataset to an excel workbook
            System.Data.DataSet ds = new System.Data.DataSet();
            var adapter = new ExportDatasetAdapter();

            // This reads a static IDField property for the list's business object. When none is
            // found, an empty name is passed instead of null, so idFld.ToString() below still
            // works.
            object idFld = AyaBizUtils.GetBizObjectStaticPropertyValue(sender, "IDField");
            if (idFld == null)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                idFld = "";
            }
            adapter.Fill(ds, sender, SelectedItems, _localizedText, idFld.ToString());

            foreach (System.Data.DataTable t in ds.Tables)
            {
                //scrub column names
                foreach (System.Data.DataColumn c in t.Columns)
                {
                    // Known prefixes are stripped anywhere in the name, so "GridView.Client"
                    // becomes "Client". If two columns end up with the same name, the rename
                    // throws.
                    string sColName = c.ColumnName;
                    sColName = sColName.Replace("RootObjectAyaTypeFilter.", "");
                    sColName = sColName.Replace("GridView.", "");
                    sColName = sColName.Replace("DataRow.", "");

                    c.ColumnName = sColName;
                }
            }

            //remove the guid column
            foreach (System.Data.DataTable t in ds.Tables)
            {
                // The helper column from the adapter is removed after the renames so it is not
                // exported; tables without it are left alone.
                if (t.Columns.Contains("guID"))
                    t.Columns.Remove("guID");
            }

            Infragistics.Documents.Excel.Workbook w = new Infragistics.Documents.Excel.Workbook();

            //Set to the Excel 97-2003 format
            w.SetCurrentFormat(Infragistics.Documents.Excel.WorkbookFormat.Excel97To2003);

            //Copy the dataset into the workbook nice and automatically!!
            foreach (System.Data.DataTable t in ds.Tables)
            {
                //Get worksheetname
                string sTableName = t.TableName;
                // For example, a 40-character table name keeps only its first 31 characters, since
                // sheet names are limited to that length.
                if (sTableName.Length > 31)  //fix for long table names that can't be a sheet name
                {
                    sTableName = sTableName.Substring(0, 31);
                }
                Infragistics.Documents.Excel.Worksheet ws = w.Worksheets.Add(sTableName);
                for (int col = 0; col < t.Columns.Count; col++)
                {
                    // Row 0 holds the column names and data starts at row 1, so a table with 3
                    // rows fills sheet rows 0 to 3.
                    ws.Rows[0].Cells[col].Value = t.Columns[col].ColumnName;
                }
                int row = 1;
                foreach (System.Data.DataRow r in t.Rows)
                {
                    var wr = ws.Rows[row++];
                    for (int col = 0; col < r.ItemArray.Length; col++)
                    {
                          object value = r.ItemArray[col];
                        // Byte arrays are written as the text "byte[]", and SmartDate values as
                        // their Date; other values go in unchanged.
                        if (value is byte[])
                        {
                            wr.Cells[col].Value = "byte[]";
                        }else 
                        if (value is SmartDate)
                        {
                                wr.Cells[col].Value = ((SmartDate)value).Date;
                        }
                        else
                        {
                            wr.Cells[col].Value = value;
                        }
                        
                       
                    }
                }
            }

            var dlg = new System.Windows.Forms.SaveFileDialog();

            // The file name comes from the localized text for the list's object name. If that is
            // empty, the list's ToString is used with the generic List prefix removed, so
            // "System.Collections.Generic.List`1[Ns.Foo]" gives "Ns.Foo]".
            string TypeName = _localizedText.GetLocalizedText(GetObjectName(sender));
            if (String.IsNullOrEmpty(TypeName))
                TypeName = sender.ToString().Replace("System.Collections.Generic.List`1[", "");
            dlg.FileName = TypeName + ".xls";
            System.Windows.Forms.DialogResult res = dlg.ShowDialog();

            // Cancel returns without saving, and the workbook built above is dropped.
            if (res == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            if (!string.IsNullOrEmpty(dlg.FileName))
            {
                // Nothing is written when the dialog hands back an empty file name.
                w.Save(dlg.FileName);
            }

        }

      

        /// <summary>
        /// Gets The ObjectType from sender
        /// </summary>
        /// <returns></returns>
        public static string GetObjectName(object sender)
        {
            try
            {
                // This looks for a public property named Item on the list and uses its value as
                // text; with no such property, the list's own ToString is the name. A null value
                // makes ToString throw. Any exception returns an empty string, which
                // DoAccess_Click passes to the localized text lookup.
                System.Reflection.PropertyInfo pi = sender.GetType().GetProperty("Item");

                if (pi == null)
                    return sender.ToString();

                object o = pi.GetValue(sender, null).ToString();

                if (o != null)
                    return o.ToString();
                else
                    return sender.ToString();
            }
            catch
            {
                return "";
            }

        }
        


    }


}
