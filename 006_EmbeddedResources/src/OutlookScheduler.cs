using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Globalization;
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;

using System.Collections.Generic;
using System.Text;

using Microsoft.Office.Interop.Outlook;
using AyaNova.Plugin.OutlookSchedule;

namespace EmbeddedResources
{
	/// <summary>
	/// Plug-in Module that synchronizes schedule items into an Outlook calendar folder
	/// </summary>
	internal class OutlookScheduler : IAyaNovaPlugin
	{
		#region PLUGIN Properties (the minimum a plugin needs)

		public string PluginName{get{return "Outlook Calendar Sync";}}
		public string PluginVersion{get{return GZTW.AyaNova.BLL.PluginVersion.Value;}}
		public string About{get{return "Copyright (C) 2005 Example Vendor Co.";}}
		public Guid PluginID{get{return new Guid("0A4FCB7E-656D-4c3b-A231-5F8C18F9E1A5");}}

		public Image PluginSmallIcon{get{return ImageResources.OutlookSchedule16;}}
		public Image PluginLargeIcon{get{return ImageResources.OutlookSchedule32;}}

        private ResourceManager _AyaNovaResourceManager;

		public ResourceManager AyaNovaResourceManager
        {
            get { return _AyaNovaResourceManager; }
            set {_AyaNovaResourceManager=value;}
        }

        #endregion

        #region PLUGIN METHODS

		//Whether this plugin version is allowed with this version of AyaNova
		private static bool _PluginGood;

		//Localized text
		private LocalizedTextTable localizedTextManager;

		//Called once when the plug in is loaded.
		public bool Initialize(Version AyaNovaVersion, LocalizedTextTable localizedText)
		{
			//CHECK PLUGIN VERSION ALLOWED - block activation of the plugin with a message if it's too new to work with this version of Ayanova
			_PluginGood=AyaBizUtils.PluginAllowed(PluginName,AyaNova.PlugIn.OutlookSchedule.Timestamp.BuildAt);
			// When the plugin is not allowed but also not too new, initialisation still succeeds.
			// Commands are then refused at the _PluginGood check.
			if(!_PluginGood)
			{
				//too new to use with this version of AyaNova
				if(AyaBizUtils.PluginTooNew(PluginName,AyaNova.PlugIn.OutlookSchedule.Timestamp.BuildAt))
				{
					MessageBox.Show("The version of "+PluginName+ " plugin is "+AyaNova.PlugIn.OutlookSchedule.Timestamp.BuildAt.ToString()+"while the subscription date is "+ AyaBizUtils.PluginSubscriptionDate(PluginName).ToString()+".  AyaNova licenses allow for paid updates for a 1 year period.  This plugin is therefore to new to work with this version of AyaNova, please renew program subscription");		
					return false;
				}
			}
			//CHECK AYANOVA VERSION
			if(AyaNovaVersion.Major<7)
			{
				MessageBox.Show("Plugins that work with AyaNova 7.0 and higher will NOT work with this version of AyaNova");		
				return false;
			}
            //Save Localized text info off to module level variable 
            localizedTextManager=localizedText;

			//Initialize module level variable with RootObject where plugin should show
			_ShowOnRoot=new List<RootObjectTypes>(); //In this case a single object type with no objectID
			// Blank means the command is offered on the main menu rather than on a specific
			// record.
			_ShowOnRoot.Add(RootObjectTypes.Blank);

			return true;
		}

		//Called once when plug in shuts down
		public void Close()
		{
			//Nothing to do
		}

		//What objects this plug in may show an option on when viewing/editing that particular object
		private static List<RootObjectTypes> _ShowOnRoot;

		//Called once for every menu item in a users menu, passing in the RootObject from where the command was selected
		//return true if plugin can support this object type
		public bool SingleObjectMenuShow(RootObjectTypes objectType)
		{
            if (_ShowOnRoot.Contains(objectType))
                return true;
            else
                return false;
		}

		//Called once for every menu item in a users menu, passing in the RootObject from where the command was selected
		//return true if plugin can support this object type
		public bool MultipleObjectsMenuShow(RootObjectTypes objectType)
		{
			return false;
		}

		//Returns the PluginMenuItems for each of the root objects from where the command was selected could be a null or empty list to make no items available for the requested object
		public List<AyaNovaPluginMenuItem> SingleObjectMenuOptions(RootObjectTypes objectType, object ayaNovaObject)
		{
            //If this plugin is not allowed to appear on this object type then return null
            if (!_ShowOnRoot.Contains(objectType))
                    return null;

			List<AyaNovaPluginMenuItem> menuItems=new List<AyaNovaPluginMenuItem>();

			menuItems.Add(new AyaNovaPluginMenuItem("Outlook Calendar Sync","syncOutlookCalendar",null,null));

			return menuItems;

		}

		//Returns the PluginMenuItems for each of the root objects from where the command was selected could be a null or empty list to make no items available for the requested object
		public List<AyaNovaPluginMenuItem> MultipleObjectsMenuOptions(RootObjectTypes objectType)
		{
            return null;
		}

		//Wrapper for message box for the main menu identifier
		private void ShowErrorMessage(string msg, string title)
		{
			MessageBox.Show(msg, title,MessageBoxButtons.OK,MessageBoxIcon.Error);		
		}

		//Display requested data intergration, returns true if completed successfully (or cancelled)
		public bool CommandSelectedForList(string commandKey, RootObjectTypes objectType, List<Guid> objectIDList, object listObject)
		{
            return false;
		}
		//Run the requested command
		public void CommandSelectedForSingleObject(string commandKey, RootObjectTypes objectType, object ayaNovaObject)
		{
            // _PluginGood is only set in Initialize, so commands stay blocked for the whole
            // session once that check has failed.
            if (!_PluginGood)
            {
                ShowErrorMessage("You do not have the aproprite security rights to use this plugin", "Security Alert");
                return;
            }

			switch (commandKey)
			{
				case "Outlook Calendar Sync":
					syncOutlookCalendar(false);
					break;
				case "syncOutlookCalendarAbridged":
					syncOutlookCalendar(true);
					break;
				default:
					break;
			}
		
        }
		#endregion


		#region ********INTERNAL CLASS PUBLIC METHODS********


		Microsoft.Office.Interop.Outlook.Application _OutlookNamespace;
		//AyaNova Schedule Folder
		//Folder in Outlook
		MAPIFolder _scheduleFolder;
        string _locationStr;
        string _proposedAppointmentPrefixStr;
        Dictionary<Guid, String> _ClientLocation;
		bool _debugdialogs=false;

		//open outlook or use already open instance
		public Microsoft.Office.Interop.Outlook.Application oNamespace
		{
			get
			{
				// One Outlook Application object is shared for the whole sync run and released in
				// the finally block of syncOutlookCalendar.
				Microsoft.Office.Interop.Outlook.Application oNamespace=_OutlookNamespace;

				if(oNamespace==null)
				{
					if(_debugdialogs)
						this.debugacon("Debug: creating namespace");

					_OutlookNamespace=new Microsoft.Office.Interop.Outlook.Application();
					if(_debugdialogs)
						this.debugacon("Debug: namespace created");
				}

				return _OutlookNamespace;
			}
		}

		//Get access to scheduleholder folder
		public MAPIFolder AyaNovaFolder
		{
			get
			{
				MAPIFolder scheduleFolder=this._scheduleFolder;

				if(scheduleFolder==null)
				{
					if(_debugdialogs)
						this.debugacon("debug: get schedule folder");

					// The folder is looked up once and kept in _scheduleFolder until the finally
					// block of syncOutlookCalendar releases it. The next run then looks it up
					// again.
					_scheduleFolder=GetFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar,"AyaNova Schedule");

					if(_scheduleFolder==null)
					{
						if(_debugdialogs)
							this.debugacon("debug: get schedule folder not found, adding");
						Microsoft.Office.Interop.Outlook.NameSpace ns = oNamespace.GetNamespace("MAPI");
						Microsoft.Office.Interop.Outlook.MAPIFolder sysFolder = ns.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
						Microsoft.Office.Interop.Outlook.Folders subFolders = sysFolder.Folders;
						// When no folder is found, it is created as a calendar subfolder directly
						// under the default calendar.
						_scheduleFolder = subFolders.Add("AyaNova Schedule", Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
						_scheduleFolder.Description = "AyaNova Schedule Holder";
					
						ReleaseComObject(subFolders);
						subFolders=null;
						ReleaseComObject(sysFolder);
						sysFolder=null;
						ReleaseComObject(ns);
						ns=null;
					}

				}
				return _scheduleFolder;
			}
		}


		public void DeleteAppointment(GZTW.AyaNova.BLL.TypeAndID GlobalIDItemToDelete)
		{
			Microsoft.Office.Interop.Outlook.AppointmentItem RV=null;
			Microsoft.Office.Interop.Outlook.Items ayaitems=AyaNovaFolder.Items;
			bool foundit=false;
			// Outlook collections are 1-based, hence i+1.
			for(int i=0;i<ayaitems.Count;i++)
			{
				Microsoft.Office.Interop.Outlook.AppointmentItem aptt=(Microsoft.Office.Interop.Outlook.AppointmentItem)ayaitems[i+1];
				Microsoft.Office.Interop.Outlook.UserProperties props=null;

				if(aptt.UserProperties!=null)
					props=aptt.UserProperties;

				if(props!=null)
					if(props.Count >= 1)
					{

						Microsoft.Office.Interop.Outlook.UserProperty p=props["AyaNovaGlobalID"];
						if(p!=null)
						{
							if(p.Value.ToString()==GlobalIDItemToDelete.ToString())
							{
								RV=aptt;
								foundit=true;
							}
							ReleaseComObject(p);
							p=null;


						}

						ReleaseComObject(props);
						props=null;
					}


				// The matched item is not released here because RV still holds it for the Delete
				// call below.
				if(foundit)
					break;

				ReleaseComObject(aptt);				
				aptt=null;
			}

			//Clean up memory
			ReleaseComObject(ayaitems);
			ayaitems=null;

			// Throws when no item carries the given ID. Inside the sync this ends up in the catch,
			// which shows the error and rethrows it.
			if(RV==null)
				throw new System.ApplicationException("item "+GlobalIDItemToDelete.ToString()+" could not be deleted because it was not found");

			RV.Delete();


			//Clean up memory
			if(RV!=null)
			{
				ReleaseComObject(RV);
				RV=null;
			}
		}

		//create an appointment item from a schulde item
		public void CreateAppointment(ShadowAppointment schItem)
		{

			Microsoft.Office.Interop.Outlook.Items _outlookItems = this.AyaNovaFolder.Items;
	
			//create new one
			Microsoft.Office.Interop.Outlook.AppointmentItem newapt=(Microsoft.Office.Interop.Outlook.AppointmentItem)_outlookItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);
			Microsoft.Office.Interop.Outlook.UserProperties props=newapt.UserProperties;

			
			// The ID is stored as text in a user property. That property is how sync runs
			// recognise entries that came from AyaNova.
			Microsoft.Office.Interop.Outlook.UserProperty GID=props.Add("AyaNovaGlobalID",Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText,false);
			GID.Value=schItem.AyaNovaTypeAndID.ToString();

			newapt.Subject=schItem.Subject;
			newapt.Location=schItem.Location;
			newapt.Start=schItem.Start;
			newapt.End=schItem.End;
			newapt.Body=schItem.BodyText;
			// Work order time shows as busy and markers as tentative.
			if(schItem.ShowTimeAsBusy)
				newapt.BusyStatus=Microsoft.Office.Interop.Outlook.OlBusyStatus.olBusy;
			else
				newapt.BusyStatus=Microsoft.Office.Interop.Outlook.OlBusyStatus.olTentative;

			newapt.ReminderSet=false;

			newapt.Save();

			ReleaseComObject(GID);
			GID=null;

			ReleaseComObject(props);
			props=null;

			ReleaseComObject(newapt);
			newapt=null;

			ReleaseComObject(_outlookItems);
			_outlookItems=null;
		}

		//our location string
		public string locationStr
		{
			get
			{
				if(_locationStr==null)
				{
					_locationStr=this.localizedTextManager.GetLocalizedText("OutlookPlugin_key_Location");
				}
	

				return _locationStr;
			}
		}

		//get client location
		public string GetClientSummary(Guid ClientID)
		{


			if(_ClientLocation==null)
			{
				_ClientLocation=new Dictionary<Guid,String>();
			}
			
			// Each client is loaded once per run. The cache is cleared in the finally block of
			// syncOutlookCalendar, so address changes are picked up on the next sync.
			if(!(_ClientLocation.ContainsKey(ClientID)))
			{
				Client cl=Client.GetItemNoMRU(ClientID);
				StringBuilder SB=new StringBuilder();
				SB.Append(cl.Name);
				SB.Append("\r\n");

				SB.Append(cl.GoToAddress.FullAddress);
				SB.Append("\r\n");
				
				SB.Append(cl.GetPrimaryContactDefaultContactInfo());
				

				_ClientLocation.Add(ClientID,SB.ToString());
			}

			return _ClientLocation[ClientID];

		}
		public string PluginDescription
		{
			get
			{
				if(_proposedAppointmentPrefixStr==null)
				{
					_proposedAppointmentPrefixStr=this.localizedTextManager.GetLocalizedText("OutlookPlugin_key_PropsedAppointmentPrefix");
				}
				return _proposedAppointmentPrefixStr;
			}
		}

		//turn an appointment list entry into a Shadowappointment
		public ShadowAppointment ToShadowAppointment(AppointmentList.AppointmentListInfo appItem)
		{

			ShadowAppointment newApt=new ShadowAppointment();

			if(appItem.SourceObjectType==RootObjectTypes.ScheduleMarker)
			{
				ScheduleMarker sm=ScheduleMarker.GetItem(appItem.SourceObjectID);
				newApt.Subject=sm.Name;
				newApt.Location=this.locationStr;
				newApt.Start=appItem.StartDateTime;
				newApt.End=appItem.EndDateTime;
				newApt.ShowTimeAsBusy=false;
				string newNote="";
				// The record name of the followed object is put above the marker notes only when
				// the marker follows something.
				if(sm.FollowID!=Guid.Empty)
				{
					newNote=NameFetcher.GetItem(new TypeAndID(sm.FollowType,sm.FollowID)).RecordName+"\r\n";
				}
				newApt.BodyText=newNote+sm.Notes;
				newApt.AyaNovaTypeAndID=new TypeAndID(RootObjectTypes.ScheduleMarker,appItem.SourceObjectID);
			}
			else
				//workorder sheduled time
			{
				//service number from parent
				WorkorderServiceList.WorkorderServiceListInfo _WSLI=WorkorderServiceList.GetListForSingleItem(appItem.WorkorderID)[0];
				newApt.Subject=appItem.ServiceNumber.ToString()+" "+_WSLI.LT_O_Client.Display;
				newApt.Location=this.PluginDescription;
				newApt.Start=appItem.StartDateTime;
				newApt.End=appItem.EndDateTime;
				newApt.ShowTimeAsBusy=true;
				newApt.BodyText=appItem.Subject+"\r\n"+this.GetClientSummary(_WSLI.LT_O_Client.Value);
				newApt.AyaNovaTypeAndID=new TypeAndID(appItem.SourceObjectType,appItem.SourceObjectID);
			}


			//Generate a checksum based on all the data to use for clash detection
			//make new string
			StringBuilder s=new StringBuilder();
			// The fields, their order and the minute-precision date format must stay identical to
			// translateOlAptToAyaNovaApt. Otherwise no entry would ever match and every sync would
			// delete and re-add everything. For example, a start of 9:30 on 5 March 2024 appends
			// "202403050930".
			s.Append(newApt.Subject);
			s.Append(newApt.Location);
			s.Append(newApt.Start.ToString("yyyyMMddHHmm"));
			s.Append(newApt.End.ToString("yyyyMMddHHmm"));
			s.Append(newApt.BodyText);
			newApt.CheckSum=this.hash(s.ToString());
				
			return newApt;
		}
				


		//find a folder whose path contains the search string, starting at a default folder
		public Microsoft.Office.Interop.Outlook.MAPIFolder GetFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders folder, string searchString)
		{
			Microsoft.Office.Interop.Outlook.NameSpace sysFolders = oNamespace.GetNamespace("MAPI");
			Microsoft.Office.Interop.Outlook.MAPIFolder fldr = FindFolder(sysFolders.GetDefaultFolder(folder),searchString);
			if(sysFolders!=null)
			{
				ReleaseComObject(sysFolders);
				sysFolders=null;
			}
			return fldr;		


		}
		public Microsoft.Office.Interop.Outlook.MAPIFolder FindFolder(Microsoft.Office.Interop.Outlook.MAPIFolder folder, string searchString)
		{
			// The starting folder itself is checked first. The match is a substring test on the
			// full folder path, not an exact name comparison.
			if(folder.FolderPath.Contains(searchString))
				return folder;
			Microsoft.Office.Interop.Outlook.Folders subFolders = folder.Folders;
			for (int i = 0; i<subFolders.Count; i++)
			{
				// Folders are 1-based like Items.
				Microsoft.Office.Interop.Outlook.MAPIFolder subFolder = subFolders[i + 1];
				if(FindFolder(subFolder, searchString) != null)
				{
					ReleaseComObject(subFolders);
					subFolders=null;
					return subFolder;
				}

				ReleaseComObject(subFolder);
				subFolder=null;
				
			}
			ReleaseComObject(subFolders);
			subFolders=null;
			
			return null;
		}

		//parse AyaNovaGlobalID out of an outlook appointment, used to parse current objects in Ayanova schedule folder
        private aptOut translateOlAptToAyaNovaApt(Microsoft.Office.Interop.Outlook.AppointmentItem olapt)
		{
			// An item with no Outlook object or no EntryID (never saved) returns type Blank,
			// Guid.Empty and an empty checksum.
			aptOut retV;
			retV.CheckSum="";
			retV.AyaNovaTypeAndID=new TypeAndID(RootObjectTypes.Blank,Guid.Empty);
			if(olapt==null)
				return retV;
			
			if(string.IsNullOrEmpty(olapt.EntryID))
				return retV;
			
			Microsoft.Office.Interop.Outlook.UserProperties props=olapt.UserProperties;
			Microsoft.Office.Interop.Outlook.UserProperty retInfo=props["AyaNovaGlobalID"];
			
            retV.AyaNovaTypeAndID = TypeAndID.Parse(retInfo.Value.ToString());
			ReleaseComObject(retInfo);
			retInfo=null;
			ReleaseComObject(props);


			props=null;

			//Generate a checksum based on all the data to use for clash detection
			//make new string
			StringBuilder s=new StringBuilder();
			// This must mirror the checksum built in ToShadowAppointment field for field. Seconds
			// are dropped by the format, so times differing only in seconds still match.
			s.Append(olapt.Subject);
			s.Append(olapt.Location);
			s.Append(olapt.Start.ToString("yyyyMMddHHmm"));
			s.Append(olapt.End.ToString("yyyyMMddHHmm"));
			s.Append(olapt.Body);
			retV.CheckSum=this.hash(s.ToString());

			
			return retV;


		}

		//release an Outlook COM object; objects that aren't COM objects (no Outlook here) need no release
		private static int ReleaseComObject(object o)
		{
			return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o) : 0;
		}

		//string hashing algorithm in use for checksums
		private string hash(string str)
		{
			System.Security.Cryptography.SHA256 sha256 = new System.Security.Cryptography.SHA256Managed(); 
			System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
			return BitConverter.ToString(sha256.ComputeHash(enc.GetBytes(str))).Replace("-","");
		}


        private void debugacon(string str)
        {
			if(this._debugdialogs)
				MessageBox.Show(str);
        }

		//Synchronize AyaNova Appointments with Outlook Appointments
		private void syncOutlookCalendar(bool _DebugDialogs)
		{
			GZTW.AyaNova.BLL.UserTypes utype=GZTW.AyaNova.BLL.User.CurrentUserType;
			// Only schedulable users get a sync, because the list below is read for the current
			// user.
			if( utype != GZTW.AyaNova.BLL.UserTypes.Schedulable)
			{
				MessageBox.Show("You do not have the aproprite security rights to use this plugin ("+utype.ToString()+").  Must have ScheduleSetInMFG rights");
				return;
			}

			// When true, every step below pops a message box. The abridged command key runs with
			// this on.
			_debugdialogs=_DebugDialogs;

            //Determine the range of dates to synchronize
            DateTime minDate=DateTime.Now.AddMinutes(-1);//add a little exclusion of prior stuff
            if(_debugdialogs)
    			MessageBox.Show("Date range is "+minDate.ToString()+" to "+minDate.AddYears(1));

            List<aptOut> SyncedAppointments = new List<aptOut>();
            List<ShadowAppointment> ScheduleAppointments = new List<ShadowAppointment>();
            
            AppointmentList ScheduleList = null;
            
            try
            {
				if(_debugdialogs)
					this.debugacon("Reading existing AyaNova Items from AyaNova Folder");

                //get all ayanova entries in ayanova schedule holder calendar
			    Microsoft.Office.Interop.Outlook.Items outlookItems = this.AyaNovaFolder.Items;
				for (int i = 0; i < outlookItems.Count; i++)
				{
					Microsoft.Office.Interop.Outlook.AppointmentItem item = (Microsoft.Office.Interop.Outlook.AppointmentItem)outlookItems[i + 1];
					// Items whose end is still after the cutoff count as current, so an
					// appointment already under way is compared instead of being left behind as
					// stale.
					if(item.Start>minDate || item.End>minDate)
					{                    
						Microsoft.Office.Interop.Outlook.UserProperties props=item.UserProperties;
						if(props!=null)
							if(props.Count >= 1)
							{
								Microsoft.Office.Interop.Outlook.UserProperty p=props["AyaNovaGlobalID"];
								if(p!=null)
								{
									SyncedAppointments.Add(this.translateOlAptToAyaNovaApt(item));
									ReleaseComObject(p);
									p=null;
								}
								ReleaseComObject(props);
								props=null;
							}
					}

					ReleaseComObject(item);
					item=null;
				}

				ReleaseComObject(outlookItems);
				outlookItems=null;

				if(_debugdialogs)
					this.debugacon(SyncedAppointments.Count.ToString()+" Ayanova items in the current outlook folder");


                //Read in all appointments in the AyaNova database that start in the next year
				if(_debugdialogs)
					this.debugacon("Reading existing AyaNova Items from AyaNova DB");
                // The window is one year from the cutoff, so later appointments are never synced.
                ScheduleList = AppointmentList.GetList(minDate, minDate.AddYears(1),User.CurrentThreadUserID);
				//Read in all schedulable users
				UserListScheduleable ScheduleableGroups=UserListScheduleable.GetList();

				
         		foreach (AppointmentList.AppointmentListInfo li in ScheduleList)
				{
					switch(li.SourceObjectType)
					{
						case RootObjectTypes.WorkorderItemScheduledUser:
							ScheduleAppointments.Add(this.ToShadowAppointment(li));
							break;
						case RootObjectTypes.ScheduleMarker:
							//Show only markers that apply to the logged in user
							switch(li.AppliesToObjectType)
							{
								case RootObjectTypes.Global:
									ScheduleAppointments.Add(this.ToShadowAppointment(li));
									break;

								case RootObjectTypes.Region:
									//Check each scheduleable and if selected user is part of the region
									foreach(UserListScheduleable.UserListScheduleableInfo usls in ScheduleableGroups)
									{
										//is this the current user?
										if(usls.ID==User.CurrentThreadUserID)
										{
											//There are two cases when we can show it
											//1) Applies to the default region
											//2) Appliestoobjectid is the same as this user's region
											if(li.AppliesToObjectID==GZTW.AyaNova.BLL.Region.DefaultRegionID)
											{
												ScheduleAppointments.Add(this.ToShadowAppointment(li));
												// This break leaves the user loop after the first
												// add, so the marker is not added twice.
												break;
											}

											if(usls.RegionID==GZTW.AyaNova.BLL.Region.DefaultRegionID)
												ScheduleAppointments.Add(this.ToShadowAppointment(li));
											else
												if(usls.RegionID==li.AppliesToObjectID)
													ScheduleAppointments.Add(this.ToShadowAppointment(li));

											// Only the current user's row matters, so the search
											// stops once it is found.
											break;
										}
									}
									break;
										
								case RootObjectTypes.User:		

									if(li.AppliesToObjectID==User.CurrentThreadUserID)
										ScheduleAppointments.Add(this.ToShadowAppointment(li));

									break;
								case RootObjectTypes.DispatchZone:	

									foreach(UserListScheduleable.UserListScheduleableInfo usls in ScheduleableGroups)
									{
										//is this the current user?
										if(usls.ID==User.CurrentThreadUserID)
										{
											//check to see if this user is in the dispatch zone
											if(usls.DispatchZoneID==li.AppliesToObjectID)
											{
												ScheduleAppointments.Add(this.ToShadowAppointment(li));
											}
											break;

										}
									}
									break;

								// Markers for a schedulable group show only when the current user
								// is a member of that group.
								case RootObjectTypes.ScheduleableUserGroup:	
									//Check whether the current user is in the scheduleable group for this item
									ScheduleableUserGroupUsersList SUGU=ScheduleableUserGroupUsersList.GetList(li.AppliesToObjectID);
									foreach(UserListScheduleable.UserListScheduleableInfo usls in ScheduleableGroups)
									{

										if(usls.ID==User.CurrentThreadUserID)
										{
											if(SUGU.Contains(usls.ID))
											{
												ScheduleAppointments.Add(this.ToShadowAppointment(li));
											}
											break;
										}
									}
									break;
								default:
									break;
							}


							break;
						default:
							break;
					}
				}

				if(_debugdialogs)
					this.debugacon(ScheduleAppointments.Count.ToString()+" Schedule Appointments found in AyaNova database satisfying above conditions");

				if(_debugdialogs)
					this.debugacon("Comparing AyaNova and Outlook lists");

				if(_debugdialogs)
				{
					StringBuilder SB=new StringBuilder();
					SB.Append("Ayanova list:\r\n");
					foreach(ShadowAppointment bad in ScheduleAppointments)
					{
						SB.Append(bad.Subject);
						SB.Append("Checksum: ");
						SB.Append(bad.CheckSum);
						SB.Append("\r\n");
					}
					this.debugacon(SB.ToString());
					SB.Length=0;
					SB.Append("Outlook list:\r\n");
					foreach(aptOut b in SyncedAppointments)
					{
						SB.Append(b.AyaNovaTypeAndID.ToString());
						SB.Append("Checksum: ");
						SB.Append(b.CheckSum);
						SB.Append("\r\n");
					}
					this.debugacon(SB.ToString());
				}

				//compare the sets and remove stale outlook entries
				int max=SyncedAppointments.Count;
				int numremoved=0;
				// Checksums are the only match key here, so any change in subject, location, times
				// or body makes an old Outlook entry unmatched. It is deleted below, and the
				// edited version is added again as new.
				for(int i=0;i<max;i++)
				{
					bool found=false;
					aptOut olAppointment=SyncedAppointments[i];
					foreach(ShadowAppointment AyaNovaAppointment in ScheduleAppointments)
					{
						if(AyaNovaAppointment.CheckSum==olAppointment.CheckSum)
						{
							found=true;
							//found it so no need to keep looking
							break;
						}
					}

					if(!found)
					{
						//didn't find it so delete this outlook one
						this.DeleteAppointment(olAppointment.AyaNovaTypeAndID);
						// Removing at i and stepping i and max back by one keeps the index on the
						// next unvisited entry after the list shrinks.
						SyncedAppointments.RemoveAt(i);
						i--;
						max--;
						numremoved++;

					}
				}
				if(_debugdialogs)
					this.debugacon("Deleted "+numremoved.ToString()+ " because they are not in AyaNova");

				//now if the ayanova one is new add it
				if(_debugdialogs)
					this.debugacon("Adding and changes");


				max=ScheduleAppointments.Count;
				numremoved=0;
				// Whatever is left in ScheduleAppointments after this loop is exactly what gets
				// created in Outlook. Unchanged items drop out here, so they are never written
				// twice.
				for(int i=0;i<max;i++)
				{
					bool found=false;
					ShadowAppointment AyaNovaAppointment=ScheduleAppointments[i];
					foreach(aptOut olAppointment in SyncedAppointments)
					{
						if(AyaNovaAppointment.CheckSum==olAppointment.CheckSum)
						{
							found=true;
							//found it so no need to keep looking
							break;
						}
					}

					if(found)
					{
						//already in outlook and unchanged so no need to add it
						ScheduleAppointments.RemoveAt(i);
						i--;
						max--;
						numremoved++;

					}
				}
				if(_debugdialogs)
					this.debugacon("Removed "+numremoved.ToString()+ " because they are already in outlook and unchanged");

				if(_debugdialogs)
				{
					if(ScheduleAppointments.Count>0)
						this.debugacon("Remaining "+ScheduleAppointments.Count.ToString()+" new/updated appointments to add");
					else
						this.debugacon("No new or updated appointments to add");
				}
				// Items reaching this point are either new or changed versions whose stale copy
				// was deleted above.
				foreach(ShadowAppointment boo in ScheduleAppointments)
				{
					CreateAppointment(boo);    
				}




            }
            catch(System.Exception ex)
            {
			    // The message is shown before rethrowing because the host may not report the
			    // exception to the user.
			    MessageBox.Show("Exception error while trying to execute sync, please note the following message and contact the vendor for assistance\r\n\r\n"+ex.ToString());
                throw ex;                
            }
            finally
			{


				// Releasing and nulling the folder, the Outlook instance and the client cache on
				// every exit means each run starts with fresh COM objects and fresh client data.
				if(_debugdialogs)
					this.debugacon("Releasing AyaNova folder");
				if(this._scheduleFolder!=null)
				{
					ReleaseComObject(this._scheduleFolder);
					this._scheduleFolder=null;
				}

				if(_debugdialogs)
					this.debugacon("Releasing outlook instance");

				if(this._OutlookNamespace!=null)
				{
					ReleaseComObject(this._OutlookNamespace);
					this._OutlookNamespace=null;
				}
				if(_ClientLocation!=null)
				{
					if(_debugdialogs)
						this.debugacon("Deleting client location cache");
					_ClientLocation.Clear();
					_ClientLocation=null;
				}

				if(_debugdialogs)
					this.debugacon("FINISHED!");


            }
		}
        #endregion

    }
}
