namespace Core{using System;using System.Reflection;using System.CodeDom.Compiler;using System.ComponentModel;using System.Diagnostics;using System.Drawing;using System.Globalization;using System.Resources;using System.Runtime.CompilerServices;using System.Windows.Forms; [DebuggerNonUserCode,GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"),CompilerGenerated]internal class ScriptResources
	{
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager temp = new ResourceManager(StringTable.GetString(2109), typeof(ScriptResources).Assembly);
                    resourceMan = temp;
				}
				return ScriptResources.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return ScriptResources.resourceCulture;
			}
			set
			{
				ScriptResources.resourceCulture = value;
			}
		}

		internal static Bitmap Script16
		{
			get
			{
				object obj = ScriptResources.ResourceManager.GetObject(StringTable.GetString(2116), ScriptResources.resourceCulture);
				return (Bitmap)obj;
			}
		}

		internal static Bitmap Script24
		{
			get
			{
				object obj = ScriptResources.ResourceManager.GetObject(StringTable.GetString(2133), ScriptResources.resourceCulture);
				return (Bitmap)obj;
			}
		}

		internal static Icon ScriptIco
		{
			get
			{
				object obj = ScriptResources.ResourceManager.GetObject(StringTable.GetString(2150), ScriptResources.resourceCulture);
				return (Icon)obj;
			}
		}

		internal static string msgSavePrompt { get { return ScriptResources.ResourceManager.GetString("msgSavePrompt", ScriptResources.resourceCulture); } }

		internal static string msgDeletePrompt { get { return ScriptResources.ResourceManager.GetString("msgDeletePrompt", ScriptResources.resourceCulture); } }

		internal static string msgDelete { get { return ScriptResources.ResourceManager.GetString("msgDelete", ScriptResources.resourceCulture); } }

		internal static string msgNoActivityName { get { return ScriptResources.ResourceManager.GetString("msgNoActivityName", ScriptResources.resourceCulture); } }

		internal static string msgNoSelectedObjectType { get { return ScriptResources.ResourceManager.GetString("msgNoSelectedObjectType", ScriptResources.resourceCulture); } }

		internal static string msgNoTypeSelected { get { return ScriptResources.ResourceManager.GetString("msgNoTypeSelected", ScriptResources.resourceCulture); } }

		internal ScriptResources()
		{
		}

		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;
	}}
