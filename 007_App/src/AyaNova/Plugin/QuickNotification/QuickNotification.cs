/*
 * Collects the users linked to one or more chosen records, shows them in a compose dialog and
 * posts a notify event to each checked user. The host first calls Initialize, which checks
 * registration and the host version and fills the static list of allowed record types. The menu
 * methods read that list, so they need a successful Initialize first. A chosen command clears the
 * shared NotifyList and fills it through InsertItem from the records, then ShowQuickNotifyForm
 * opens the dialog. The dialog is passed this instance and works on the same list, subscriber
 * cache and user picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.PlugIn;
using AyaNova.PlugIn.QuickNotification;
using GZTW.AyaNova.BLL;
using System.Windows.Forms;
using System.Resources;
using App.Resources;
using System.ComponentModel;

namespace AyaNova.Plugin.QuickNotification
{
    /// <summary>
    /// One instance keeps the recipient rows, the subscriber cache and the user picks between
    /// commands. Each command resets the rows and the user picks. The subscriber cache is loaded
    /// once and is not reset anywhere in this class.
    /// </summary>
    public class QuickNotification : IAyaNovaPlugin
    {
        // Names of the recipient grid's columns: the NotifyItem properties bound to them.
        public const string COL_CHECK = "Send", COL_USERNAME = "UserName", COL_NAME = "Category", COL_LASTNAME = "Source";
        /// <summary>
        /// Stays null until Initialize gets past its checks. The menu methods call Contains on it,
        /// so they need a successful Initialize first or they throw NullReferenceException.
        /// </summary>
        private static List<RootObjectTypes> lstValidObjectTypesForExtract = null;
        /// <summary>
        /// Set by Initialize. A false value only stops loading when the build is also too new for
        /// the subscription. Otherwise the plugin loads and ValidateEnablement refuses its menus.
        /// </summary>
        private static bool bRegistered;
        /// <summary>
        /// Stored and returned through AyaNovaResourceManager only; nothing else in this class
        /// reads it.
        /// </summary>
        private ResourceManager rm;
        /// <summary>
        /// Kept from Initialize and used to turn locale keys into the category labels of the
        /// recipient rows.
        /// </summary>
        private GZTW.AyaNova.BLL.LocalizedTextTable localizedText;

        #region Fields
          /// <summary>
          /// Subscriber user IDs, fetched on the first read of Subscribers and then reused for the
          /// instance's lifetime.
          /// </summary>
          private List<Guid> m_lstSubscribers;
          /// <summary>
          /// Cached user pick list. Each command sets it to null so that Active flags and names are
          /// fetched again.
          /// </summary>
          private UserPickList m_lstUserPicks;
          /// <summary>
          /// Recipient rows for the current command, created on first read of NotifyList and
          /// cleared at the start of each command.
          /// </summary>
          private BindingList<NotifyItem> m_blstNotifyList = null;
        #endregion

        #region IAyaNovaPlugin Members

        public string PluginName
        {
            // The same string is the key that Initialize passes to the registration and
            // subscription-date checks.
            get { return StringTable.ReadString(381); }
        }

        public string PluginVersion
        {
            get { return StringTable.ReadString(527); }
        }

        public string About
        {
            get { return StringTable.ReadString(534); }
        }

        public Guid PluginID
        {
            // Parsed anew on every read; the Guid constructor throws FormatException if the string
            // is not in a GUID format.
            get { return new Guid(StringTable.ReadString(599)); }
        }



        public System.Drawing.Image PluginSmallIcon
        {
            get { return AppResources.QuickNotification16; }
        }

        public System.Drawing.Image PluginLargeIcon
        {
            get { return AppResources.QuickNotification32; }
        }

        public ResourceManager AyaNovaResourceManager
        {
            get
            {
                return rm;
            }
            set
            {
                rm = value;
            }
        }

        
        /// <summary>
        /// Returns false, so the host does not load the plugin, in two cases. The first is an
        /// unregistered plugin whose build is newer than the subscription allows; the second is a
        /// host whose major version is below 7. An unregistered plugin that is not too new still
        /// loads, with bRegistered left false.
        /// </summary>
        public bool Initialize(Version AyaNovaVersion,LocalizedTextTable localizedText)
        {
            this.localizedText = localizedText;
            //Plugin registration check
            bRegistered = AyaBizUtils.PluginAllowed(StringTable.ReadString(381), Timestamp.BuildAt);
            if (!bRegistered)
            {
                if (AyaBizUtils.PluginTooNew(StringTable.ReadString(381), Timestamp.BuildAt))
                {
                    // The message is built from three text pieces, the build timestamp and the
                    // subscription date for the plugin name.
                    MessageBox.Show(StringTable.ReadString(676) + Timestamp.BuildAt.ToString() + StringTable.ReadString(793) + AyaBizUtils.PluginSubscriptionDate(StringTable.ReadString(381)).ToString() + StringTable.ReadString(884));
                    return false;
                }
            }

            // Only the major part is compared: a 6.x host is refused, and any 7.x or later host
            // passes.
            if (AyaNovaVersion.Major < 7)
            {
                MessageBox.Show(StringTable.ReadString(1066));
                return false;
            }

            // Built only after both checks pass. Nothing is included so the single-object menu can
            // appear with no record selected, which lists all users.
            lstValidObjectTypesForExtract = new List<RootObjectTypes>();
            lstValidObjectTypesForExtract.Add(RootObjectTypes.Nothing);
            lstValidObjectTypesForExtract.Add(RootObjectTypes.User);
            lstValidObjectTypesForExtract.Add(RootObjectTypes.AppointmentList);
            lstValidObjectTypesForExtract.Add(RootObjectTypes.WorkorderService);
            lstValidObjectTypesForExtract.Add(RootObjectTypes.Workorder);
            lstValidObjectTypesForExtract.Add(RootObjectTypes.Memo);

            return true;
        }

        public void Close() { }

        public bool SingleObjectMenuShow(RootObjectTypes objectType)
        {
            // Shares the allowed-type set with MultipleObjectsMenuShow, so Nothing passes here
            // too.
            return lstValidObjectTypesForExtract.Contains(objectType);
        }


        public bool MultipleObjectsMenuShow(RootObjectTypes objectType)
        {
            return lstValidObjectTypesForExtract.Contains(objectType);
        }

        /// <summary>
        /// Returns null rather than an empty list when the type is not allowed or enablement fails.
        /// ValidateEnablement shows an error box, so building the options can pop up a message. The
        /// one item's key is the same string the command methods compare against.
        /// </summary>
        public List<AyaNovaPluginMenuItem> SingleObjectMenuOptions(RootObjectTypes objectType, object ayaNovaObject)
        {
            if (!lstValidObjectTypesForExtract.Contains(objectType))
                return null;
            if (!ValidateEnablement())
                return null;



            List<AyaNovaPluginMenuItem> l = new List<AyaNovaPluginMenuItem>();
            l.Add(new AyaNovaPluginMenuItem(StringTable.ReadString(1198), StringTable.ReadString(1231), null, null));
            return l;
        }

        /// <summary>
        /// Same checks as the single-object options, except that Nothing gets no menu here, because
        /// the list command has no case for it.
        /// </summary>
        public List<AyaNovaPluginMenuItem> MultipleObjectsMenuOptions(RootObjectTypes objectType)
        {
            if (!lstValidObjectTypesForExtract.Contains(objectType))
                return null;
            if(!ValidateEnablement())
                return null;

            if (objectType == RootObjectTypes.Nothing)
                return null;


            List<AyaNovaPluginMenuItem> l = new List<AyaNovaPluginMenuItem>();
            l.Add(new AyaNovaPluginMenuItem(StringTable.ReadString(1198), StringTable.ReadString(1231), null, null));
            return l;
        }

        /// <summary>
        /// Runs the checks in order: registration, Lite mode, notification turned on in global
        /// settings, then at least one subscriber. The first failure shows its own error and
        /// returns false, so later checks do not run. The last check is the first read of
        /// Subscribers, which triggers the fetch.
        /// </summary>
        private bool ValidateEnablement()
        {
            if (!bRegistered)
            {
                ShowMsgBox(StringTable.ReadString(1278), StringTable.ReadString(1416));
                return false;
            }

            if (AyaBizUtils.Lite)
            {
                ShowMsgBox(StringTable.ReadString(1441), StringTable.ReadString(1562));
                return false;
            }

            if (!AyaBizUtils.GlobalSettings.UseNotification)
            {
                ShowMsgBox(StringTable.ReadString(1615), StringTable.ReadString(1951));
                return false;
            }

            // Passes only if the subscriber fetch returned at least one user ID.
            if (Subscribers.Count == 0)
            {
                ShowMsgBox(StringTable.ReadString(1990), StringTable.ReadString(2386));
                return false;
            }

            return true;
        }

        private void ShowMsgBox(string message, string title)
        {
            System.Windows.Forms.MessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        /// <summary>
        /// An empty objectIDList means the whole list object is used; otherwise only rows whose ID
        /// is in objectIDList are used. Rows are built by record type, then the dialog is shown.
        /// Every return here yields false. An unknown record type or list type returns before the
        /// dialog is shown.
        /// </summary>
        public bool CommandSelectedForList(string commandKey, RootObjectTypes objectType, List<Guid> objectIDList, object listObject)
        {

            // Clearing first keeps rows from a previous command out of this one. Nulling the picks
            // forces InsertItem to read fresh Active flags.
            NotifyList.Clear();
            m_lstUserPicks = null;

            // Example: nothing selected gives an ID count of 0, so bFullList is true. The list
            // branches then walk every row instead of filtering.
            Boolean bFullList = (objectIDList.Count == 0);

            // When the key does not match, the switch is skipped but the dialog below still opens,
            // with the list cleared above left empty.
            if (commandKey == StringTable.ReadString(1198)) // Notify quick notification
            {
                    switch (objectType)
                    {
                        case RootObjectTypes.AppointmentList:
                            // Becomes true when the list object is a non-empty appointment list.
                            // The ID rows added after the loop are then unchecked, so only the
                            // appointment-derived rows start out checked.
                            Boolean bIsSPT = false;

                            if (listObject != null)
                            {
                                // A list object of any other type gives null here, so only
                                // objectIDList contributes rows.
                                List<AppointmentList.AppointmentListInfo> plist = listObject as List<AppointmentList.AppointmentListInfo>;
                                if (plist != null)
                                {
                                    if (plist.Count > 0)
                                        bIsSPT = true;
                                    foreach (AppointmentList.AppointmentListInfo apti in plist)
                                    {
                                        switch (apti.SourceObjectType)
                                        {
                                            // For a scheduled-user appointment, AppliesToObjectID
                                            // is used directly as the recipient user ID.
                                            case RootObjectTypes.WorkorderItemScheduledUser:
                                                InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2435)), apti.AppliesToObjectID, true);
                                                break;
                                            // For schedule markers, recipients depend on the kind
                                            // of object the marker applies to. Other source types
                                            // add no rows.
                                            case RootObjectTypes.ScheduleMarker:
                                                switch (apti.AppliesToObjectType)
                                                {
                                                    //Message based items needing AppliesTo Recipient lists for users
                                                    case RootObjectTypes.Region:
                                                        // Active scheduleable users only. If the marker
                                                        // applies to the default region, every such user is
                                                        // added. Otherwise users in the default region or in
                                                        // the marker's region are added. Example: with a
                                                        // marker for region R, users in R or the default
                                                        // region get rows; users in any other region do not.
                                                        foreach (UserListScheduleable.UserListScheduleableInfo ui in UserListScheduleable.GetList())
                                                        {
                                                            if (ui.Active)
                                                                if (apti.AppliesToObjectID == Region.DefaultRegionID)
                                                                    InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2492)), ui.ID, true);
                                                                else if (ui.RegionID == Region.DefaultRegionID)
                                                                    InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2492)), ui.ID, true);
                                                                else if (ui.RegionID == apti.AppliesToObjectID)
                                                                    InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2492)), ui.ID, true);
                                                        }
                                                        break;

                                                    case RootObjectTypes.User:
                                                        InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2492)), apti.AppliesToObjectID, true);
                                                        break;

                                                    // A global marker adds every active scheduleable
                                                    // user.
                                                    case RootObjectTypes.Global:
                                                        foreach (UserListScheduleable.UserListScheduleableInfo ui in UserListScheduleable.GetList())
                                                        {
                                                            if (ui.Active)
                                                                InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2492)), ui.ID, true);
                                                        }
                                                        break;

                                                    // A dispatch-zone marker adds only active
                                                    // scheduleable users whose zone matches the marker's
                                                    // target.
                                                    case RootObjectTypes.DispatchZone:
                                                        foreach (UserListScheduleable.UserListScheduleableInfo ui in UserListScheduleable.GetList())
                                                        {

                                                            if (ui.Active)
                                                                if (ui.DispatchZoneID == apti.AppliesToObjectID)
                                                                    InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2492)), ui.ID, true);
                                                        }
                                                        break;


                                                    case RootObjectTypes.ScheduleableUserGroup:
                                                        // Group membership is fetched once per marker,
                                                        // before the user loop, and each active scheduleable
                                                        // user is then checked against it.
                                                        ScheduleableUserGroupUsersList suglist = ScheduleableUserGroupUsersList.GetList(apti.AppliesToObjectID);

                                                        foreach (UserListScheduleable.UserListScheduleableInfo ui in UserListScheduleable.GetList())
                                                        {
                                                            if (ui.Active)
                                                                if (suglist.Contains(ui.ID)) //user is in the notify group
                                                                    InsertItem(apti.Subject, localizedText.GetLocalizedText(StringTable.ReadString(2492)), ui.ID, true);
                                                        }
                                                        break;
                                                }//Message Base Types inner
                                                break;
                                        }//Message Base Types outer
                                    }//end foreach
                                }

                            }//if (listObject != null)


                            // Each selected ID becomes a user row. Example: a non-empty
                            // appointment list makes bIsSPT true, so these rows start unchecked;
                            // with no appointment list they start checked.
                            foreach (Guid g in objectIDList)
                            {
                                InsertItem(localizedText.GetLocalizedText(StringTable.ReadString(2525)), localizedText.GetLocalizedText(StringTable.ReadString(2580)), g, !bIsSPT);
                            }
                            break;
                        // For the full list the list object is cast to UserList, and the cast
                        // throws InvalidCastException for any other type. Each row's
                        // LT_User_Label_LastName value is used as the user ID.
                        case RootObjectTypes.User:
                            if (bFullList)
                            {
                                UserList lstUser = (UserList)listObject;
                                foreach (UserList.UserListInfo u in lstUser)
                                {
                                    InsertItem("", localizedText.GetLocalizedText(StringTable.ReadString(2609)), u.LT_User_Label_LastName.Value, true);
                                }

                            }
                            else
                            {
                                foreach (Guid g in objectIDList)
                                {
                                    InsertItem("", localizedText.GetLocalizedText(StringTable.ReadString(2609)), g, true);
                                }
                            }
                            break;

                        // The list kind is chosen by the runtime type name of listObject through a
                        // name-to-index table. The table is built on first use and kept in
                        // LookupTable.NameIndex for later calls.
                        case RootObjectTypes.WorkorderService:
                            Type lt = listObject.GetType();
                            if (LookupTable.NameIndex == null)
                            {
                                // The nine names map to indexes 0 to 8, which match the case
                                // labels below. Dictionary.Add would throw ArgumentException if
                                // two names were equal.
                                Dictionary<string, int> index = new Dictionary<string, int>(9);
                                index.Add(StringTable.ReadString(2622), 0);
                                index.Add(StringTable.ReadString(2663), 1);
                                index.Add(StringTable.ReadString(2730), 2);
                                index.Add(StringTable.ReadString(2781), 3);
                                index.Add(StringTable.ReadString(2834), 4);
                                index.Add(StringTable.ReadString(2883), 5);
                                index.Add(StringTable.ReadString(2932), 6);
                                index.Add(StringTable.ReadString(2981), 7);
                                index.Add(StringTable.ReadString(3036), 8);
                                LookupTable.NameIndex = index;
                            }
                            int listKind;
                            // A type name missing from the table returns false before any rows are
                            // added or the dialog opens.
                            if (lt.Name == null || !LookupTable.NameIndex.TryGetValue(lt.Name, out listKind))
                                return false;
                            switch (listKind)
                            {
                                default:
                                    return false;
                                // Filters on the workorder ID, loads each matching workorder and
                                // expands all of its items. A workorder listed in several rows is
                                // loaded and expanded once per row. That can repeat recipient
                                // rows, which SelectedUserList reduces to one send per user.
                                case 0:
                                    //WorkorderServiceList
                                    WorkorderServiceList wslist = (WorkorderServiceList)listObject;
                                    foreach (WorkorderServiceList.WorkorderServiceListInfo iws in wslist)
                                    {
                                        if (bFullList || (objectIDList.Contains(iws.LT_O_Workorder.Value)))
                                        {
                                            Workorder lreference = Workorder.GetItemNoMRU(iws.LT_O_Workorder.Value);
                                            doInsertItemsForWorkOrder(lreference, iws.LT_O_Workorder.Display);
                                        }
                                    } //foreach
                                    break;

                                case 1:
                                    //WorkorderServiceScheduledUserList
                                    WorkorderServiceScheduledUserList lstWsuser = (WorkorderServiceScheduledUserList)listObject;
                                    // The category label comes from the list's own locale key and
                                    // is computed once for every row.
                                    string s = localizedText.GetLocalizedText(lstWsuser.LocaleKey);
                                    foreach (WorkorderServiceScheduledUserList.WorkorderServiceScheduledUserListInfo i in lstWsuser)
                                    {
                                        if (bFullList || objectIDList.Contains(i.LT_WorkorderItemScheduledUser_Label_ID))
                                        {
                                            // Source text is the workorder display, a separator
                                            // string and the scheduled start date; the recipient
                                            // is the scheduled user.
                                            InsertItem(i.LT_O_Workorder.Display + StringTable.ReadString(3089) + i.LT_WorkorderItemScheduledUser_Label_StartDate.ToString(), s, i.LT_WorkorderItemScheduledUser_Label_UserID.Value, true);
                                        }
                                    }
                                    break;


                                case 2:
                                    //WorkorderItemLaborList
                                    WorkorderServiceLaborList lstLwlist = (WorkorderServiceLaborList)listObject;
                                    // Same pattern as the scheduled-user case, filtered on labor
                                    // ID, using the labor user and the service start date.
                                    string labostr = localizedText.GetLocalizedText(lstLwlist.LocaleKey);
                                    foreach (WorkorderServiceLaborList.WorkorderServiceLaborListInfo l in lstLwlist)
                                    {
                                        if (bFullList || (objectIDList.Contains(l.LT_WorkorderItemLabor_Label_ID)))
                                        {

                                            InsertItem(l.LT_O_Workorder.Display + StringTable.ReadString(3089) + l.LT_WorkorderItemLabor_Label_ServiceStartDate.ToString(), labostr, l.LT_WorkorderItemLabor_Label_UserID.Value, true);

                                        }
                                    }
                                    break;


                                case 3:
                                    //WorkorderServiceTravelList

                                    WorkorderServiceTravelList lstTwlist = (WorkorderServiceTravelList)listObject;
                                    string travstr = localizedText.GetLocalizedText(lstTwlist.LocaleKey);

                                    foreach (WorkorderServiceTravelList.WorkorderServiceTravelListInfo t in lstTwlist)
                                    {

                                        if (bFullList || (objectIDList.Contains(t.LT_WorkorderItemTravel_Label_ID)))
                                        {

                                            // The travel row has no user field, so the full
                                            // workorder is fetched by the travel ID. The travel is
                                            // found by item ID and then by the travel ID as a
                                            // string, and its UserID becomes the recipient.
                                            InsertItem(t.LT_O_Workorder.Display + StringTable.ReadString(3089) + t.LT_WorkorderItemTravel_Label_TravelStartDate.ToString(), travstr, Workorder.GetWorkorderByRelativeNoMRU(RootObjectTypes.WorkorderItemTravel, t.LT_WorkorderItemTravel_Label_ID).WorkorderItems[t.LT_WorkorderItem_Label_ID].Travels[t.LT_WorkorderItemTravel_Label_ID.ToString()].UserID, true);
                                        }
                                    }
                                    break;

                                case 4:
                                    //WorkorderItemList
                                    WorkorderServiceItemList lstIwlist = (WorkorderServiceItemList)listObject;
                                    foreach (WorkorderServiceItemList.WorkorderServiceItemListInfo iwi in lstIwlist)
                                    {
                                        if (bFullList || (objectIDList.Contains(iwi.LT_WorkorderItem_Label_ID)))
                                        {
                                            Workorder lreference = Workorder.GetItemNoMRU(iwi.LT_O_Workorder.Value);
                                            doInsertItemsForWorkOrder(lreference.WorkorderItems[iwi.LT_WorkorderItem_Label_ID], iwi.LT_O_Workorder.Display);
                                        }
                                    }
                                    break;

                                case 5:
                                    //WorkorderServicePartList
                                    WorkorderServicePartList lstPwlist = (WorkorderServicePartList)listObject;
                                    foreach (WorkorderServicePartList.WorkorderServicePartListInfo p in lstPwlist)
                                    {
                                        if (bFullList || (objectIDList.Contains(p.LT_WorkorderItemPart_Label_ID)))
                                        {
                                            Workorder lreference = Workorder.GetItemNoMRU(p.LT_O_Workorder.Value);
                                            doInsertItemsForWorkOrder(lreference.WorkorderItems[p.LT_WorkorderItem_Label_ID], p.LT_O_Workorder.Display);
                                        }
                                    }
                                    break;

                                case 6:
                                    //WorkorderServiceLoanList
                                    WorkorderServiceLoanList lstLwalist = (WorkorderServiceLoanList)listObject;
                                    foreach (WorkorderServiceLoanList.WorkorderServiceLoanListInfo l in lstLwalist)
                                    {
                                        if (bFullList || (objectIDList.Contains(l.LT_WorkorderItemLoan_Label_ID)))
                                        {
                                            Workorder lreference = Workorder.GetItemNoMRU(l.LT_O_Workorder.Value);
                                            doInsertItemsForWorkOrder(lreference.WorkorderItems[l.LT_WorkorderItem_Label_ID], l.LT_O_Workorder.Display);
                                        }
                                    }
                                    break;

                                case 7:
                                    //WorkorderServiceExpenseList
                                    WorkorderServiceExpenseList lstEwlist = (WorkorderServiceExpenseList)listObject;
                                    foreach (WorkorderServiceExpenseList.WorkorderServiceExpenseListInfo e in lstEwlist)
                                    {
                                        if (bFullList || (objectIDList.Contains(e.LT_WorkorderItemMiscExpense_Label_ID)))
                                        {
                                            Workorder lreference = Workorder.GetItemNoMRU(e.LT_O_Workorder.Value);
                                            doInsertItemsForWorkOrder(lreference.WorkorderItems[e.LT_WorkorderItem_Label_ID], e.LT_O_Workorder.Display);
                                        }
                                    }
                                    break;

                                case 8:
                                    //WorkorderServiceCustomList
                                    WorkorderServiceCustomList lstCwlist = (WorkorderServiceCustomList)listObject;
                                    foreach (WorkorderServiceCustomList.WorkorderServiceCustomListInfo c in lstCwlist)
                                    {
                                        // Unlike cases 5 to 7, this filter uses the item ID
                                        // itself, because the custom list rows are keyed by item.
                                        if (bFullList || (objectIDList.Contains(c.LT_WorkorderItem_Label_ID)))
                                        {
                                            Workorder lreference = Workorder.GetItemNoMRU(c.LT_O_Workorder.Value);
                                            doInsertItemsForWorkOrder(lreference.WorkorderItems[c.LT_WorkorderItem_Label_ID], c.LT_O_Workorder.Display);
                                        }
                                    }
                                    break;
                            }//swtich eval typeof
                            break;

                        // The recipient is the memo's sender (FromID). The fixed label goes in as
                        // source and the memo header as category. The header gets the same
                        // substring replacement that InsertItem applies to every source.
                        case RootObjectTypes.Memo:
                            string lang = User.CurrentUserLanguage;

                            if (bFullList)
                            {
                                MemoList lst = (MemoList)listObject;
                                foreach (MemoList.MemoListInfo memoi in lst)
                                {
                                    // Each memo is fetched again in the current user's language to
                                    // read its header and sender.
                                    MemoFetcher m = MemoFetcher.GetItem(memoi.ID, lang);
                                    InsertItem(localizedText.GetLocalizedText(StringTable.ReadString(3096)), m.ShortHeader.Replace(StringTable.ReadString(3109), StringTable.ReadString(3114)), m.FromID, true);
                                }
                            }
                            else
                            {
                                foreach (Guid memoID in objectIDList)
                                {
                                    MemoFetcher m = MemoFetcher.GetItem(memoID, lang);
                                    InsertItem(localizedText.GetLocalizedText(StringTable.ReadString(3096)), m.ShortHeader.Replace(StringTable.ReadString(3109), StringTable.ReadString(3114)), m.FromID, true);
                                }
                            }
                            break;

                        default:
                            // Types without a case return false without showing the dialog.
                            return false;
                    }
            }
            ShowQuickNotifyForm();
            return false;
        }

        /// <summary>
        /// Same flow as the list command, for a single record. The object's runtime type is checked
        /// before the cast, so a mismatched object adds no rows but the dialog still opens. Types
        /// without a case return before the dialog.
        /// </summary>
        public void CommandSelectedForSingleObject(string commandKey, RootObjectTypes objectType, object ayaNovaObject)
        {
            NotifyList.Clear();
            m_lstUserPicks = null;

            if (commandKey == StringTable.ReadString(1198)) // Notify quick notification
            {
                    switch (objectType)
                    {
                        case RootObjectTypes.Nothing:
                            // Reads the user pick list, refetched because it was nulled above.
                            // Only schedulable, non-schedulable and administrator users get rows.
                            // InsertItem still drops inactive ones and unchecks non-subscribers.
                            foreach (UserPickList.UserPickListInfo l in this.UserList)
                                if (l.Type == UserTypes.Schedulable || l.Type == UserTypes.NonSchedulable || l.Type == UserTypes.Administrator)
                                    InsertItem(StringTable.ReadString(3117), localizedText.GetLocalizedText(StringTable.ReadString(2609)), l.ID, true);
                            break;

                        case RootObjectTypes.User:
                            if (ayaNovaObject != null)
                                if (ayaNovaObject is User)
                                    InsertItem("", localizedText.GetLocalizedText(StringTable.ReadString(2609)), ((User)ayaNovaObject).ID, true);
                            break;

                        case RootObjectTypes.Workorder:
                            if (ayaNovaObject != null)
                                if (ayaNovaObject is Workorder)
                                    doInsertItemsForWorkOrder((Workorder)ayaNovaObject, "");
                            break;

                        case RootObjectTypes.Memo:
                            string lang = User.CurrentUserLanguage;
                            if (ayaNovaObject != null)
                                if (ayaNovaObject is MemoFetcher)
                                {
                                    MemoFetcher m = ((MemoFetcher)ayaNovaObject);
                                    InsertItem(localizedText.GetLocalizedText(StringTable.ReadString(3096)), m.ShortHeader.Replace(StringTable.ReadString(3109), StringTable.ReadString(3114)), m.FromID, true);
                                }
                            break;

                        default:
                            return;
                    }
            }
            ShowQuickNotifyForm();
        }

        /// <summary>
        /// An empty prefix is replaced by the workorder's service number, so rows from a single
        /// workorder still show which order they came from. Every item is then expanded with that
        /// prefix.
        /// </summary>
        private void doInsertItemsForWorkOrder(Workorder thisOrder, string sPrePendText)
        {
            if (string.IsNullOrEmpty(sPrePendText))
                sPrePendText = thisOrder.WorkorderService.ServiceNumber.ToString();
            foreach (WorkorderItem wi in thisOrder.WorkorderItems)
                doInsertItemsForWorkOrder(wi, sPrePendText);
        }

        /// <summary>
        /// Adds rows in three passes, one each for scheduled users, labor and travel, each with its
        /// own category label. Parts, loans and expenses add no rows here. Example: an item with
        /// two scheduled users and one labor entry gives three rows. The same user can appear more
        /// than once.
        /// </summary>
        private void doInsertItemsForWorkOrder(WorkorderItem itm, String PreString)
        {
            String lab = "";
            lab = localizedText.GetLocalizedText(StringTable.ReadString(2435));
            foreach (WorkorderItemScheduledUser sc in itm.ScheduledUsers)
                InsertItem(PreString + StringTable.ReadString(3089) + sc.StartDate.ToString(), lab, sc.UserID, true);
            lab = localizedText.GetLocalizedText(StringTable.ReadString(3136));
            foreach (WorkorderItemLabor lb in itm.Labors)
                InsertItem(PreString + StringTable.ReadString(3089) + lb.ServiceStartDate.ToString(), lab, lb.UserID, true);
            lab = localizedText.GetLocalizedText(StringTable.ReadString(3177));
            foreach (WorkorderItemTravel tv in itm.Travels)
                InsertItem(PreString + StringTable.ReadString(3089) + tv.TravelStartDate.ToString(), lab, tv.UserID, true);
        }

        #endregion

        /// <summary>
        /// New rows are blocked while the dialog is open and allowed again afterwards. Events are
        /// posted only on OK, with at least one checked row and content reported by the dialog.
        /// Each distinct checked user gets one event carrying the trimmed message.
        /// </summary>
        public void ShowQuickNotifyForm()
        {
            NotifyList.AllowNew = false;

            QuickNotificationCompose qnc = new QuickNotificationCompose(this);

            DialogResult result = qnc.ShowDialog();
            NotifyList.AllowNew = true;
            if (result == DialogResult.OK)
                if (HasSelectedUsers)
                    if (qnc.HasSomethingToSend)
                        foreach (Guid gUserID in SelectedUserList)
                            NotifyEvent.AddOrUpdateEvent(RootObjectTypes.User, gUserID, 1, gUserID, qnc.MesageToSend.Trim());
            // Dispose runs after the result is handled, so the dialog's message is still readable
            // above.
            qnc.Dispose();
        }

        /// <summary>
        /// Fetched on first read and then kept. Later changes to subscriptions are not seen by this
        /// instance.
        /// </summary>
        public List<Guid> Subscribers
        {
            get
            {
                if (m_lstSubscribers == null)
                    m_lstSubscribers = NotifySubscribersListFetcher.GetItem(1, RootObjectTypes.User, Guid.Empty);
                return m_lstSubscribers;
            }
        }

        /// <summary>
        /// Fetched again after each command sets m_lstUserPicks to null, then reused for every
        /// InsertItem call in that command.
        /// </summary>
        public UserPickList UserList
        {
            get
            {
                if (m_lstUserPicks == null)
                    m_lstUserPicks = UserPickList.GetList(false);
                return m_lstUserPicks;
            }
        }

        /// <summary>
        /// Adds one recipient row. An empty user ID or an inactive user adds nothing. A user who is
        /// not a subscriber still gets a row, but unchecked. Example: active subscriber with bSend
        /// true gives a checked row; active non-subscriber gives an unchecked row. Rows for the
        /// same user are not merged here.
        /// </summary>
        public void InsertItem(string source, string category, Guid userID, Boolean bSend)
        {
            if (userID == Guid.Empty)
                return;
            if (!UserList[userID.ToString()].Active)
                return;
            if (!Subscribers.Contains(userID))
                bSend = false;
            // The source gets the same substring replacement used for memo headers. The pick list
            // entry for the user is stored with the row.
            NotifyList.Add(new NotifyItem(category, source.Replace(StringTable.ReadString(3109), StringTable.ReadString(3114)), UserList[userID], userID, bSend));
        }

        /// <summary>
        /// Created once with edits allowed and removal through binding refused. AllowNew is
        /// switched off only while the dialog is open.
        /// </summary>
        public BindingList<NotifyItem> NotifyList
        {
            get
            {
                if (m_blstNotifyList == null)
                {
                    m_blstNotifyList = new BindingList<NotifyItem>();
                    m_blstNotifyList.AllowNew = true;
                    m_blstNotifyList.AllowRemove = false;
                    m_blstNotifyList.RaiseListChangedEvents = true;
                    m_blstNotifyList.AllowEdit = true;
                }
                return m_blstNotifyList;
            }
        }

        /// <summary>
        /// Sets every row of that user, including non-subscriber rows that InsertItem left
        /// unchecked.
        /// </summary>
        public void CheckAllForUser(Boolean bCheck, Guid UserID)
        {
            foreach (NotifyItem n in NotifyList)
                if (n.UserID == UserID)
                    n.Send = bCheck;
        }

        /// <summary>
        /// Only subscriber rows change, so non-subscribers stay unchecked. The early return on an
        /// empty list skips the subscriber fetch.
        /// </summary>
        public void CheckAll(Boolean bCheck)
        {
            if (NotifyList.Count == 0)
                return;
            foreach (NotifyItem n in NotifyList)
                if (Subscribers.Contains(n.UserID))
                    n.Send = bCheck;
        }

        /// <summary>
        /// Stops at the first checked row; an empty list gives false.
        /// </summary>
        public Boolean HasSelectedUsers
        {
            get
            {
                foreach (NotifyItem n in NotifyList)
                    if (n.Send)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Keeps each user once, in the order their first checked row appears. Example: checked
        /// rows for users A, B, A give A, B, so A gets one event.
        /// </summary>
        public List<Guid> SelectedUserList
        {
            get
            {
                //Don't send twice to the same person, this is important
                List<Guid> lstSelectedUsers = new List<Guid>();
                foreach (NotifyItem n in NotifyList)
                    if (n.Send)
                        if (!lstSelectedUsers.Contains(n.UserID))
                            lstSelectedUsers.Add(n.UserID);
                return lstSelectedUsers;
            }
        }

        void m_blstNotifyList_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
        }//func: m_blstNotifyList_ListChanged

    }
}
