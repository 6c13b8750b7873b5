using System.Threading.Tasks;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>Sets the server's inventory use to match the client's, before warehouses and parts arrive.</summary>
        private async Task InitInventory(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Setting inventory use");
            progress.Append("Inventory in use: " + V7UseInventory);
            dynamic data = (await util.GetAsync("global-biz-setting")).ObjectResponse["data"];
            data.useInventory = V7UseInventory;
            await util.PutAsync("global-biz-setting", data);
        }
    }
}
