// Stand-in for the desktop client's plug-in interface (the client can't be had): the members the plug-ins implement.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using GZTW.AyaNova.BLL;

namespace AyaNova.PlugIn
{
    public interface IAyaNovaPlugin
    {
        string PluginName { get; }
        string PluginVersion { get; }
        string About { get; }
        Guid PluginID { get; }
        Image PluginSmallIcon { get; }
        Image PluginLargeIcon { get; }
        ResourceManager AyaNovaResourceManager { get; set; }
        bool Initialize(Version AyaNovaVersion, LocalizedTextTable localizedText);
        void Close();
        bool SingleObjectMenuShow(RootObjectTypes objectType);
        bool MultipleObjectsMenuShow(RootObjectTypes objectType);
        List<AyaNovaPluginMenuItem> SingleObjectMenuOptions(RootObjectTypes objectType, object ayaNovaObject);
        List<AyaNovaPluginMenuItem> MultipleObjectsMenuOptions(RootObjectTypes objectType);
        bool CommandSelectedForList(string commandKey, RootObjectTypes objectType, List<Guid> objectIDList, object listObject);
        void CommandSelectedForSingleObject(string commandKey, RootObjectTypes objectType, object ayaNovaObject);
    }
}
