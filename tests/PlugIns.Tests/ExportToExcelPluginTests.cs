/*
 * Starts the export plug-in by loading client data and creating its internal class by name. It
 * then checks the workbook its list command writes, the refusal of the list menu without a
 * licence, and which types get that menu. The export runs with a DialogAnswerer typing a temp path
 * into the save dialog, and the file is then read back with NPOI and deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace PlugIns.Tests
{
    public class ExportToExcelPluginTests
    {
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Does the host's part: the data file, then the internal plug-in class created and initialized.</summary>
        private static IAyaNovaPlugin StartPlugin()
        {
            HostData.Load(Path.Combine(Dir, "clients.json"));
            // The plug-in class is internal, so it is found by name, throwing if absent, and
            // created through its non-public constructor.
            Type t = typeof(AyaNova.Plugin.ExportToExcel.ExportDatasetAdapter).Assembly.GetType("ExportToExcel.Internal.ExportToExcelPlugin", true);
            IAyaNovaPlugin plugin = (IAyaNovaPlugin)Activator.CreateInstance(t, true);
            Assert.True(plugin.Initialize(new Version(7, 6), LocalizedTextTable.Load()));
            return plugin;
        }

        [Fact]
        public void ExportWritesTheHeaderAndOnlyTheSelectedRowsOfAClientList()
        {
            IAyaNovaPlugin plugin = StartPlugin();
            // A unique temp name, deleted in finally whether or not the asserts pass.
            string path = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N") + ".xls");
            var selected = new List<Guid>
            {
                new Guid("11111111-1111-1111-1111-111111111111"),
                new Guid("22222222-2222-2222-2222-222222222222"),
                new Guid("33333333-3333-3333-3333-333333333333")
            };
            try
            {
                // Behind the licence gate: the command is called as the host would once the menu item is chosen.
                using (var dialogs = new DialogAnswerer { SavePath = path })
                    plugin.CommandSelectedForList("Calculate sitting hours for Work Days", RootObjectTypes.Client, selected, ClientList.GetList());

                byte[] bytes = File.ReadAllBytes(path);
                // The first four bytes must equal a fixed signature before the file is parsed as a
                // workbook.
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });
                using (var fs = File.OpenRead(path))
                {
                    ISheet sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                    Assert.Equal("ClientList", sheet.SheetName);
                    // Row 0 holds the column captions as the text keys the plug-in wrote.
                    Assert.Equal(new[] { "LT_O_Client", "LT_Client_Label_AccountNumber", "LT_Common_Label_Created", "LT_Client_Label_Logo" },
                        new[] { 0, 1, 2, 3 }.Select(c => sheet.GetRow(0).GetCell(c).StringCellValue));
                    // LastRowNum is zero-based, so 3 means the header plus exactly the three
                    // selected clients.
                    Assert.Equal(3, sheet.LastRowNum);
                    Assert.Equal(new[] { "ACME Plumbing", "Bayside Dental", "Cedar Farms" },
                        new[] { 1, 2, 3 }.Select(r => sheet.GetRow(r).GetCell(0).StringCellValue));
                    Assert.Equal(new DateTime(2024, 1, 15, 9, 30, 0), sheet.GetRow(1).GetCell(2).DateCellValue);
                    // A logo holding bytes is written as the text byte[], while the second
                    // client's logo cell is blank.
                    Assert.Equal("byte[]", sheet.GetRow(1).GetCell(3).StringCellValue);
                    Assert.Equal(CellType.Blank, sheet.GetRow(2).GetCell(3).CellType);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ListMenuIsRefusedWithoutALicence()
        {
            IAyaNovaPlugin plugin = StartPlugin();
            using (var dialogs = new DialogAnswerer())
            {
                // Without a licence the list menu call returns null and shows one expiry message.
                Assert.Null(plugin.MultipleObjectsMenuOptions(RootObjectTypes.Client));
                Assert.Equal(new[] { "Plugin Expired: Your license for this plug-in has expired." }, dialogs.Messages);
            }
        }

        [Fact]
        public void ScheduleMarkersGetNoListMenu()
        {
            IAyaNovaPlugin plugin = StartPlugin();
            Assert.False(plugin.MultipleObjectsMenuShow(RootObjectTypes.ScheduleMarker));
            Assert.True(plugin.MultipleObjectsMenuShow(RootObjectTypes.Client));
        }
    }
}
