using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using AyaNova.PlugIn;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {
        #region Export Functions

        //renames applied in order before the Custom1 key is shifted
        private static readonly string[,] v7KeyRenamesBeforeCustom1 = new string[,]
        {
            { "AddressAddress", "Address" },
            { "ContactPhoneContactPhone", "ContactPhone" },
            { "ContactPhonePhone", "ContactPhone" },
            { "PurchaseOrderPurchaseOrder", "PurchaseOrder" },
            { "WorkorderItemMiscExpenseExpense", "WorkorderItemMiscExpense" },
            { "WorkorderItemTravelTravel", "WorkorderItemTravel" },
            { "DashboardDashboard", "Dashboard" },
            { "ScheduleMarkerScheduleMarker", "ScheduleMarker" },
            { "ScheduleMarker", "Reminder" },
            { "ScheduleMarkerARGB", "ReminderARGB" },
            { "ScheduleMarkerColor", "ReminderColor" },
            { "ScheduleMarkerCompleted", "ReminderCompleted" },
            { "ScheduleMarkerEventCreated", "ReminderEventCreated" },
            { "ScheduleMarkerEventPendingAlert", "ReminderEventPendingAlert" },
            { "ScheduleMarkerFollowUp", "ReminderFollowUp" },
            { "ScheduleMarkerList", "ReminderList" },
            { "ScheduleMarkerName", "ReminderName" },
            { "ScheduleMarkerNotes", "ReminderNotes" },
            { "ScheduleMarkerRecurrence", "ReminderRecurrence" },
            { "ScheduleMarkerScheduleMarkerSourceType", "ReminderSourceType" },
            { "ScheduleMarkerSourceID", "ReminderSourceID" },
            { "ScheduleMarkerStartDate", "ReminderStartDate" },
            { "ScheduleMarkerStopDate", "ReminderStopDate" },
            { "ScheduleEditScheduleMarker", "ScheduleEditReminder" },
            { "ScheduleNewScheduleMarker", "ScheduleNewReminder" },
            { "Custom9", "Custom10" },
            { "Custom8", "Custom9" },
            { "Custom7", "Custom8" },
            { "Custom6", "Custom7" },
            { "Custom5", "Custom6" },
            { "Custom4", "Custom5" },
            { "Custom3", "Custom4" },
            { "Custom2", "Custom3" }
        };

        //renames applied in order after the Custom1 key is shifted
        private static readonly string[,] v7KeyRenamesAfterCustom1 = new string[,]
        {
            { "Custom0", "Custom1" },
            { "Common", "" },
            { "FormFieldDataType", "UiFieldDataType" },
            { "UserUserType", "UserType" },
            { "UserTypesUtilityNotification", "UserTypesUtility" },
            { "LocaleCustomizeText", "TranslationCustomizeText" },
            { "LocaleExport", "TranslationExport" },
            { "LocaleImport", "TranslationImport" },
            { "LocaleList", "TranslationList" },
            { "LocaleLocaleFile", "TranslationFile" },
            { "LocaleUIDestLocale", "TranslationDest" },
            { "LocaleUISourceLocale", "TranslationSource" },
            { "LocaleWarnLocaleLocked", "TranslationWarnLocked" },
            { "LocalizedTextDisplayText", "TranslationDisplayText" },
            { "LocalizedTextDisplayTextCustom", "TranslationDisplayTextCustom" },
            { "LocalizedTextKey", "TranslationKey" },
            { "LocalizedTextLocale", "Translation" },
            { "LocalizedText", "TranslatedText" },
            { "DateRangeInTheLastYear", "DateRangePastYear" },
            { "ToolbarCustomizeDialog", "CustomizeDialog" },
            { "Client", "Customer" },
            { "LoanItem", "LoanUnit" },
            { "WorkorderPreventiveMaintenance", "PM" },
            { "WorkorderQuote", "Quote" },
            { "WorkorderService", "Workorder" },
            { "Workorder", "WorkOrder" },
            { "CustomerNoteCustomerNoteTypeID", "CustomerNoteTypeId" },
            { "CustomerRequestPartCustomerServiceRequestItemID", "CustomerRequestItemId" },
            { "WorkOrderItemMiscExpense", "WorkOrderItemExpense" },
            { "WorkOrderItemLoanLoan", "WorkOrderItemLoan" },
            { "WorkOrderItemLaborLabor", "WorkOrderItemLabor" },
            { "UserTypesAdministrator", "UserTypeAdministrator" },
            { "UserTypesCustomer", "UserTypeCustomer" },
            { "UserTypesHeadOffice", "UserTypeHeadOffice" },
            { "UserTypesNonSchedulable", "UserTypeNotService" },
            { "UserTypesSchedulable", "UserTypeService" },
            { "UserTypesUtility", "UserTypeUtility" },
            { "UserTypesSubContractor", "UserTypeServiceContractor" },
            { "RateRate", "Rate" },
            { "WorkOrderStatusCompletedStatus", "CompletedStatus" },
            { "WorkOrderStatusName", "StatusName" },
            { "PopUpNotes", "AlertNotes" },
            { "PartPartNumber", "PartName" }
        };

        /// <summary>
        /// Converts a v7 translation key into the v8 key naming, returns "**SKIP**" for keys that are not carried over
        /// </summary>
        public string Translatev7TranslationKey(string oldKey)
        {
            //toolbar keys are not used anymore
            if (oldKey.StartsWith("UI.ToolBar.")) return "**SKIP**";
            // Both spellings of the toolbar section occur, and StartsWith is case-sensitive, so
            // each is checked.
            if (oldKey.StartsWith("UI.Toolbar.")) return "**SKIP**";

            // These keys have no counterpart in the new naming and are dropped, like the toolbar
            // keys.
            switch (oldKey)
            {
                case "O.WikiPage":
                case "UI.Command.LocalizedTextDesign":
                case "O.WorkorderItemOutsideService":
                case "O.WorkorderService.CloseByDate":
                case "UI.Label.CurrentUserName":
                case "UI.Go.Search":
                case "ClientRequestTech.Label.ClientServiceRequestItemID":
                    return "**SKIP**";
            }

            // Worked example: "O.Client.Label.Name" becomes "O.Client.Name", then "Client.Name",
            // then "ClientName", and finally "CustomerName" through the Client rename.
            string newKey = oldKey.Replace(".Label.", ".");
            if (newKey.StartsWith("O."))
                newKey = newKey.Replace("O.", "");

            // Section words are reduced to a plain separator, which is stripped with the other
            // dots below. So "UI.Command.Save" ends up as "Save".
            foreach (string section in new string[] { ".ToolBar.", ".Go.", ".Command.", ".Error.", ".Object." })
                newKey = newKey.Replace(section, ".");

            // Runs after the section words are removed, so a key like "UI.Go.X" has already lost
            // ".Go." and only the leading "UI." remains to strip here.
            if (newKey.StartsWith("UI."))
                newKey = newKey.Replace("UI.", "");

            //v8 keys have no separators
            newKey = newKey.Replace(".", "");

            // The shifts run from Custom9 down to Custom2 so no number is moved twice. In
            // ascending order, "Custom2" would become "Custom3", then "Custom4", and so on up to
            // "Custom10". Custom1 is left for the next step because "Custom1" is also a prefix of
            // "Custom10".
            for (int i = 0; i < v7KeyRenamesBeforeCustom1.GetLength(0); i++)
                newKey = newKey.Replace(v7KeyRenamesBeforeCustom1[i, 0], v7KeyRenamesBeforeCustom1[i, 1]);

            //don't touch the Custom10 that was just made from Custom9
            if (!newKey.EndsWith("Custom10"))
                newKey = newKey.Replace("Custom1", "Custom2");

            // These run after the Custom1 shift so that the Custom1 made here from Custom0 is not
            // pushed on to Custom2. Order inside the table also matters. "WorkorderService"
            // becomes "Workorder", which the next entry turns into "WorkOrder". That is why later
            // entries such as "WorkOrderItemMiscExpense" spell it with a capital O.
            for (int i = 0; i < v7KeyRenamesAfterCustom1.GetLength(0); i++)
                newKey = newKey.Replace(v7KeyRenamesAfterCustom1[i, 0], v7KeyRenamesAfterCustom1[i, 1]);

            return newKey;
        }

        /// <summary>
        /// Guesses which stock language a custom locale was made from by comparing a few known texts
        /// </summary>
        public string GuessCustomLocaleSourceLanguage(LocalizedTextTable lt)
        {
            // Every language starts at zero, so even one that matches nothing can still be
            // returned. If no sample matches, all counts tie. OrderByDescending is a stable sort,
            // so ties go to the earliest entry in the dictionary's enumeration order, which gives
            // "en" when nothing matches.
            Dictionary<string, int> votes = new Dictionary<string, int>();
            votes.Add("en", 0);
            votes.Add("de", 0);
            votes.Add("fr", 0);
            votes.Add("es", 0);

            //languages in the same order as the sample texts below
            string[] languages = new string[] { "en", "de", "es", "fr" };

            //key followed by the stock text in each language
            string[][] samples = new string[][]
            {
                new string[] { "Error.UnableToOpenEmailUrl",
                    "Unable to open email address",
                    "E-Mail-Adresse kann nicht geöffnet werden",
                    "No puede abrirse la dirección de e-mail",
                    "Impossible d'ouvrir l'adresse e-mail" },
                new string[] { "Global.Label.AllowScheduleConflicts",
                    "Allow Schedule Conflicts",
                    "Planungskonflikte zulassen",
                    "Permitir conflictos de programación",
                    "Autoriser les conflits de programme" },
                new string[] { "ReportEditor.Label.Properties",
                    "Properties",
                    "Eigenschaften",
                    "Propiedades",
                    "Propriétés" },
                new string[] { "UI.Help.TechSupport",
                    "Technical support",
                    "Technische Unterstützung",
                    "Asistencia técnica",
                    "Assistance technique" },
                new string[] { "StopWords3",
                    "would some what such make come while its use those see out who ll but get have same up well because between for all each does came just from was an these himself very under over more",
                    "hattest hattet hier hinter ich ihr ihre im in ist ja jede jedem jeden jeder jedes jener jenes jetzt kann kannst können könnt machen mein meine mit muß mußt musst müssen müßt nach nachdem nein nicht nun oder seid sein seine sich",
                    "detras detrás dia día dias días donde dónde dos durante e el él ella ellas ellos en encima enfrente enseguida entre es esa ésa esas ésas ese ése eso esos ésos esta está ésta estado estados estan están estar estas éstas este éste esto estos éstos ex",
                    "font foce haut hos ici il ils je juste la le les leu là ma maintenant mais mes mine moins mon mot même ni nommés note nous nouveaux ou où pa pace paole pas pesonnes peut peu pièce plupat pou pouquoi quand que quel" }
            };

            foreach (string[] sample in samples)
            {
                // The key is looked up in the custom locale's table. A sample the user changed
                // matches no column and gives no vote.
                string text = lt.LT[sample[0]];
                // Each language's index here must match its column in the sample rows: column i +
                // 1 holds the text for languages[i].
                for (int i = 0; i < languages.Length; i++)
                {
                    if (text == sample[i + 1])
                    {
                        votes[languages[i]]++;
                        // A text can match only one language, so each sample gives at most one
                        // vote.
                        break;
                    }
                }
            }

            //the language with the most matches wins
            return votes.OrderByDescending(x => x.Value).Take(1).Single().Key;
        }

        #region Utilities

        void ExportUnitModelCategories(ProgressForm progress)
        {
            // The unique-name tracking is cleared for each list, so names are only made unique
            // within that list. The suffix keeps equal names from different lists apart as tags.
            ResetUniqueNames();
            UnitModelCategories items = UnitModelCategories.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " Unit model categories");
            // Each source ID gets exactly one tag. Later exports look up the tag by that ID to
            // relate records to this category.
            foreach (UnitModelCategory item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".unitmodelcategory"));
            }
        }

        void ExportUnitServiceTypes(ProgressForm progress)
        {
            // Cleared again so service type names are not made unique against the model categories
            // exported before.
            ResetUniqueNames();
            UnitServiceTypes items = UnitServiceTypes.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " Unit service types");
            foreach (UnitServiceType item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".unitservicetype"));
            }
        }

        #endregion
        void ExportWorkorderItemTypes(ProgressForm progress)
        {
            // Each list starts with fresh unique-name tracking, so duplicates are only resolved
            // within work order item types.
            ResetUniqueNames();
            WorkorderItemTypes items = WorkorderItemTypes.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " Workorder item types");
            foreach (WorkorderItemType item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".workorderitemtype"));
            }
        }




        void ExportRegions(ProgressForm progress)
        {
            ResetUniqueNames();
            // An empty filter string is passed to GetList.
            RegionList items = RegionList.GetList(string.Empty);
            progress.Append("Compiling " + items.Count.ToString() + " Regions");
            // Regions are keyed by the Value of the name label column, and the tag is built from
            // its Display text.
            foreach (RegionList.RegionListInfo item in items)
            {
                //TAG MAP
                //tag map to name for relating this data to where it's used
                this.TagMap.Add(item.LT_Region_Label_Name.Value, util.NormalizeTag(GetUniqueName(item.LT_Region_Label_Name.Display) + ".region"));
            }
        }




        void ExportClientGroups(ProgressForm progress)
        {
            ResetUniqueNames();
            // Two client groups with the same name get distinct tags through GetUniqueName. Here
            // the ".clientgroup" suffix separates them from other lists.
            ClientGroups items = ClientGroups.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " Client groups");
            foreach (ClientGroup item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".clientgroup"));
            }
        }

        void ExportWorkorderCategories(ProgressForm progress)
        {
            ResetUniqueNames();
            // Same pattern: tags are unique within work order categories and kept apart from other
            // lists by the suffix.
            WorkorderCategories items = WorkorderCategories.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " Workorder categories");
            foreach (WorkorderCategory item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".workordercategory"));
            }
        }


        void ExportPartCategories(ProgressForm progress)
        {
            ResetUniqueNames();
            // Same pattern for part categories, with the ".partcategory" suffix.
            PartCategories items = PartCategories.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " Part categories");
            foreach (PartCategory item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".partcategory"));
            }
        }
        void ExportScheduleableUserGroups(ProgressForm progress)
        {
            ResetUniqueNames();
            // This list comes from a pick list rather than a full collection. Its items are keyed
            // by the ID and Name the pick list provides.
            ScheduleableUserGroupPickList items = ScheduleableUserGroupPickList.GetList();
            progress.Append("Compiling " + items.Count.ToString() + " Scheduleable user groups");
            foreach (ScheduleableUserGroupPickList.ScheduleableUserGroupPickListInfo item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".scheduleableusergroup"));
            }
        }



        void ExportDispatchZones(ProgressForm progress)
        {
            ResetUniqueNames();
            DispatchZones items = DispatchZones.GetItems(false);
            progress.Append("Compiling " + items.Count.ToString() + " Dispatch zones");
            foreach (DispatchZone item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".dispatchzone"));
            }
        }

        void ExportUserSkills(ProgressForm progress)
        {
            ResetUniqueNames();
            // Skill tags use a hyphenated suffix. NormalizeTag is applied to the full name plus
            // suffix.
            UserSkills items = UserSkills.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " User skills");
            foreach (UserSkill item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".user-skill"));
            }
        }

        void ExportUserCertifications(ProgressForm progress)
        {
            ResetUniqueNames();
            // Certifications follow the same pattern with their own hyphenated suffix.
            UserCertifications items = UserCertifications.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " User certifications");
            foreach (UserCertification item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".user-certification"));
            }
        }

        void ExportClientNoteTypes(ProgressForm progress)
        {
            ResetUniqueNames();
            // Note type tags also use a hyphenated suffix, which keeps them apart from client
            // group tags built from the same names.
            ClientNoteTypes items = ClientNoteTypes.GetItems();
            progress.Append("Compiling " + items.Count.ToString() + " Client note types");
            foreach (ClientNoteType item in items)
            {
                //TAG MAP
                //tag map to generated ID for relating this data to where it's used
                this.TagMap.Add(item.ID, util.NormalizeTag(GetUniqueName(item.Name) + ".client-note-type"));
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Converts the object custom field data (AN7 type) into a JSON string appropriately formatted to be sent to AyaNova V8's API
        /// </summary>
        /// <param name="biz">A business object which may have Custom# properties</param>
        /// <param name="dateFields">A list of indexes for the CUSTOM Date fields for this object</param>
        string CustomFieldData(object biz, List<int> dateFields)
        {
            //This is the business object which may have from 0 to 10 custom fields
            dynamic res = new JObject();

            //Check the custom fields
            for (var i = 0; i < 10; i++)
            {
                //These should be strings to begin with but if they are not, they are converted appropriately always
                string val = biz.GetType().GetProperty("Custom" + i).GetValue(biz, null).ToString();

                //Ties, empty strings and nulls map to null
                if (String.IsNullOrWhiteSpace(val))
                    val = null;

                //If parsed as a date, convert and output with V8 assumptions (i.e. the date does not have a timezone as this is data entered at a particular time in their desk, irrespective of timezone)
                //If it's not a valid date date then just paste the data as is
                if (null != val && dateFields.Contains(i))
                {
                    // TryParse uses the current culture, so day and month order follow the machine
                    // running the export. A value that does not parse is passed through unchanged.
                    DateTime aTempDate = new DateTime();
                    if (DateTime.TryParse(val, out aTempDate))
                    {
                        //translate to UTC for export
                        val = aTempDate.ToUniversalTime().ToString("s");
                        //RFC3339 requires trailing "Z" since it has no timezone, for other date related fields in V8 the milliseconds are required as well
                        if (!String.IsNullOrWhiteSpace(val))
                            val += ".000Z";
                    }
                }

                // Custom0 is written as "c1" and Custom9 as "c10", the same one-up shift applied
                // to the text keys above. Empty values are left out entirely rather than sent as
                // null.
                if (!String.IsNullOrWhiteSpace(val))
                    res["c" + (i + 1)] = val;
            }

            //Convert our schema object to string
            return res.ToString();
        }

        /// <summary>
        /// Returns the V7 custom fields defined for an object if at least one of them is visible, otherwise null
        /// </summary>
        /// <param name="sObject">V7 object name</param>
        public static ObjectCustomFields ObjectHasCustomFieldDataToExport(string sObject)
        {
            // Retrieve V7 custom fields for this object if any
            ObjectCustomFields ocf = ObjectCustomFields.GetItems(sObject);
            // Returns null both when the object has no custom fields and when none of them is
            // visible. Callers can then treat "nothing to export" as a single case.
            if (ocf.Count == 0) return null;
            foreach (ObjectCustomField objectCustomField in ocf)
            {
                // One visible field is enough to return the whole collection, hidden fields
                // included.
                if (objectCustomField.Visible) return ocf;
            }
            return null;
        }
        #endregion Helpers

    }//eoc
}//eons
