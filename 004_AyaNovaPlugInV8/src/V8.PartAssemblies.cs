/*
 * Copies every part assembly from the v7 business layer into the v8 API, one record at a time. The
 * progress form's KeepGoing flag is checked before starting and again before each assembly, so the
 * user can stop the run. For each assembly, a grid-criteria XML filtered on its ID loads its part
 * rows. Each row's part is mapped to its v8 ID, and the result is posted as JSON with the import
 * tag. The new v8 ID returned by the post is then used to write an event-log entry carrying the
 * mapped creator and modifier.
 */
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Threading.Tasks;
namespace AyaNova.PlugIn.V8
{

    internal partial class V8 : IAyaNovaPlugin
    {




        private async Task ExportPartAssemblies(ProgressForm progress)

        {
            // Called before any GetUniqueName call so that name tracking starts fresh for this
            // export.
            ResetUniqueNames();

            if (progress.KeepGoing)
            {



                progress.Op("Start part assemblies export");

                //just to clear display afterward sub op
                progress.SubOp("");

                //add the items
                string objectNameDisplay = "Part Assembly";
                PartAssemblies objs = PartAssemblies.GetItems();
                progress.Append("Exporting " + objs.Count.ToString() + " " + objectNameDisplay + " part records");

                foreach (PartAssembly o in objs)
                {
                    // Cancelling only stops later records; assemblies already posted stay in v8.
                    if (!progress.KeepGoing)
                        break;



                    // Guid.ToString() gives the bare hyphenated form, so the braces around the
                    // uppercased ID are added by hand in this and the next line.
                    string CabinetCriteria = @"<?xml version=""1.0"" encoding=""utf-16"" standalone=""yes""?><GRIDCRITERIA>  <COLUMNITEM CM=""aPartAssembly.aName"" UI=""LT_O_PartAssembly"" PIN=""0"" WIDTH=""120"" SORT=""ASC"" />  <COLUMNITEM CM=""aPart.aPartNumber"" UI=""LT_Part_Label_PartNumber"" PIN=""0"" WIDTH=""111"" />  <COLUMNITEM CM=""aPart.aName"" UI=""LT_O_Part"" PIN=""0"" WIDTH=""135"" />  <COLUMNITEM CM=""aManufacturers.aName"" UI=""LT_Part_Label_ManufacturerID"" PIN=""0"" WIDTH=""114"" />  <WHEREITEMGROUP GROUPLOGICALOPERATOR=""And"" UI=""LT_O_PartAssembly""><WHEREITEM COMPAREOPERATOR=""Equals"" CM=""aPartAssembly.aID"" UICOMPAREVALUE="""" TYPE=""System.Guid"" COMPAREVALUE=""{";
                    CabinetCriteria += o.ID.ToString().ToUpperInvariant()
                        + @"}"" />  </WHEREITEMGROUP></GRIDCRITERIA>";
                    PartList items = GZTW.AyaNova.BLL.PartList.GetList(CabinetCriteria);

                    dynamic item = new JObject();
                    item.name = GetUniqueName(o.Name);
                    progress.Op(objectNameDisplay + " " + item.name);
                    item.active = o.Active;
                    item.notes = o.Description;

                    //now construct the cabinet data
                    JArray partArr = new JArray();
                    foreach (PartList.PartListInfo ci in items)
                    {
                        dynamic part = new JObject();
                        // Each part-list row becomes one entry with quantity 1, so a part listed
                        // twice gives two entries rather than quantity 2.
                        part.partId = await Getv7v8IdMap(ci.LT_O_Part.Value, RootObjectTypes.Part, true, true, null);
                        part.partAssemblyId = 0;
                        part.quantity = 1;
                        partArr.Add(part);
                    }
                    item.items = partArr;

                    //Standard import list add
                    List<string> tags = new List<string>();
                    AddImportTag(tags);
                    SetTags(item, tags);//- for import format for v8

                    //API upload of item
                    dynamic importResponse = await util.PostAsync("part-assembly", item);
                    // The v8 ID from the response is what ties the event-log entry below to the
                    // uploaded assembly.
                    Int64 oid = util.IdFromResponse(importResponse);

                    //Event log entry with creator and modifier
                    Int64 iv7UserIdCreator = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(o.Creator);
                    Int64 iv7UserIdModifier = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(o.Modifier);
                    await util.EventLog(util.AyaType.PartAssembly, oid, iv7UserIdCreator, iv7UserIdModifier, o.Created, o.Modified);
                }
            }

        }
    }

}
