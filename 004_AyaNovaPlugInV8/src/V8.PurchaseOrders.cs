/*
 * Copies every v7 purchase order into v8 through its REST API, one order at a time, with orders
 * read in ascending creation order. Each order becomes a JSON object: v7 IDs for vendor, customer,
 * project, parts, warehouses, users and tax codes are swapped for v8 IDs through the shared
 * v7-to-v8 ID map, so those objects must already have been exported. Receipt data is folded into
 * each line item before the order is posted. The returned v8 ID is added to the map, then
 * attachments, wiki text and event log entries are sent. Work-order part request links are queued
 * in PoItemPartRequestMap, and the highest PO number seen sets v8's numbering seed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows.Forms;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {
        /// <summary>
        /// Export Purchase Orders from v7
        /// </summary>
        private async System.Threading.Tasks.Task ExportPurchaseOrders(ProgressForm progress)
        {
            //Orders are dependent on:
            // - users
            //TAX CODES
            //Parts
            //VENDORS
            //CUSTOMERS
            //Units (for units of measure)
            //CURRENCY
            //Projects
            if (!progress.KeepGoing)
                return;
            // Nothing is exported when the v7 database does not use inventory, so the v8 seed is
            // not touched either.
            if (!V7UseInventory)
                return;

            const string objectV8Type = "PurchaseOrder";

            progress.Op("Start Purchase orders export");
            progress.SubOp("");
            // A null request means the object type has no custom field data, and then no
            // customFields property is added to any order.
            var customFieldsRequest = ObjectHasCustomFieldDataToExport(objectV8Type);
            var exportCustomFields = customFieldsRequest != null ? true : false;
            var customFieldsV7v8Map = await ExportCustomFieldSchema(customFieldsRequest, objectV8Type, objectV8Type);

            const string m_DataListAllPurchaseOrdersCriteria = @"<?xml version=""1.0"" encoding=""utf-16"" standalone=""yes""?><GRIDCRITERIA>  <COLUMNITEM CM=""aPurchaseOrder.aCreated"" UI=""LT_Common_Label_Created"" PIN=""0"" WIDTH=""146"" SORT=""ASC"" /></GRIDCRITERIA>";
            var purchaseOrderList = PurchaseOrderList.GetListByCriteria(
            m_DataListAllPurchaseOrdersCriteria);
            progress.Append("Exporting " + purchaseOrderList.Count + " " + objectV8Type + "s");

            //For each, PO
            foreach (PurchaseOrderList.PurchaseOrderListInfo li in purchaseOrderList)
            {
                if (!progress.KeepGoing)
                    return;

                // Each order gets its own tag list, so import tags never carry over from one order
                // to the next.
                List<string> posttags = new List<string>();
                AddImportTag(posttags);

                //Build json
                var srcPO = PurchaseOrder.GetItem(li.LT_PurchaseOrder_Label_PONumber.Value);
                var purchaseOrder = new TypeAndID(RootObjectTypes.PurchaseOrder, srcPO.ID);
                dynamic jsonObj = new JObject();

                jsonObj.serial = srcPO.PONumber;

                // Duplicates are skipped before anything is posted or mapped, so the same v7 order
                // is never created twice in v8.
                if (IsDuplicatev7v8IdMapItem(srcPO.ID, li.LT_PurchaseOrder_Label_PONumber.Display, progress))
                    continue;
                progress.Op(objectV8Type + " " + jsonObj.serial);
                // Keeps a running maximum of v7 PO numbers; for example, orders numbered 12, 40
                // and 7 leave it at 40.
                if (srcPO.PONumber > _highestPurchaseOrderNumberExported)
                    _highestPurchaseOrderNumberExported = srcPO.PONumber;
                jsonObj.notes = srcPO.Notes;
                jsonObj.vendorMemo = srcPO.VendorMemo;
                // The NullOk lookup is used for optional links such as the drop-ship customer and
                // project, while the required vendor uses the plain lookup.
                jsonObj.dropShipToCustomerId = await Getv7v8IdMapNullOk(srcPO.DropShipToClientID, RootObjectTypes.Client);
                jsonObj.referenceNumber = srcPO.ReferenceNumber;
                jsonObj.vendorId = await Getv7v8IdMap(srcPO.VendorID, RootObjectTypes.Vendor, true, true);
                jsonObj.orderedDate = util.DateToV8(srcPO.OrderedDate);
                jsonObj.expectedReceiveDate = util.DateToV8(srcPO.ExpectedReceiveDate);
                jsonObj.status = (int)srcPO.Status;
                jsonObj.projectId = await Getv7v8IdMapNullOk(srcPO.ProjectID, RootObjectTypes.Project);
                //Get all the receipts made against this PO
                const string m_DataListPurchaseOrderReceipts =
@"<?xml version=""1.0"" encoding=""utf-16"" standalone=""yes""?><GRIDCRITERIA><COLUMNITEM CM=""aPurchaseOrderReceipt.aReceivedDate"" UI=""LT_PurchaseOrderReceipt_Label_ReceivedDate"" PIN=""0"" WIDTH=""121"" SORT=""ASC"" /><COLUMNITEM CM=""aPurchaseOrder.aPONumber"" UI=""LT_PurchaseOrder_Label_PONumber"" PIN=""0"" WIDTH=""105"" /><COLUMNITEM CM=""grid"" UI=""LT_O_PurchaseOrderReceipt"" PIN=""0"" WIDTH=""155"" /><WHEREITEMGROUP GROUPLOGICALOPERATOR=""And"" UI=""LT_PurchaseOrder_Label_PONumber""><WHEREITEM COMPAREOPERATOR=""Equals"" CM=""aPurchaseOrder.aID"" UICOMPAREVALUE="""" TYPE=""System.Guid"" COMPAREVALUE=""{";
                // The receipt query adds this order's GUID, uppercased and wrapped in braces, to
                // the criteria text, so only receipts against this order come back.
                var receipts = PurchaseOrderReceiptListDetailed.GetList(m_DataListPurchaseOrderReceipts + srcPO.ID.ToString().ToUpper() + @"}"" /></WHEREITEMGROUP></GRIDCRITERIA>");
                //Put in a PO receipt object collection for easier recordset nav
                List<PurchaseOrderReceipt> purchaseOrderReceipts = new List<PurchaseOrderReceipt>();
                foreach (PurchaseOrderReceiptListDetailed.PurchaseOrderReceiptListDetailedInfo poli in receipts)
                {
                    purchaseOrderReceipts.Add(PurchaseOrderReceipt.GetItem(poli.LT_O_PurchaseOrderReceipt.Value));
                }

                //Now go through items, building a string of NOTES
                StringBuilder textblock1 = new StringBuilder("");
                StringBuilder textblock2 = new StringBuilder("");

                dynamic jitems = new JArray();
                foreach (PurchaseOrderItem poi in srcPO.OrderItems)
                {
                    dynamic jsonItem = new JObject();
                    // The parent order has no v8 ID until the POST below returns, so this field is
                    // sent as zero.
                    jsonItem.purchaseOrderId = 0;
                    jsonItem.partId = await Getv7v8IdMap(poi.PartID, RootObjectTypes.Part, true, true);
                    jsonItem.partWarehouseId = await Getv7v8IdMap(poi.PartWarehouseID, RootObjectTypes.PartWarehouse, true, true);
                    jsonItem.quantityOrdered = poi.QuantityOrdered;
                    jsonItem.quantityReceived = poi.QuantityReceived;

                    var serialnumbers = new StringBuilder("");

                    jsonItem.purchaseOrderCost = poi.PurchaseOrderCost;
                    jsonItem.partRequestedById = await Getv7v8IdMapNullOk(poi.PartRequestedByID, RootObjectTypes.User);
                    jsonItem.purchaseTaxCodeId = await Getv7v8IdMapNullOk(poi.PurchaseTaxCodeID, RootObjectTypes.TaxCode);
                    // An empty GUID means the line was not raised from a work-order part request,
                    // and then nothing is queued for later linking.
                    if (poi.WorkorderItemPartRequestID != System.Guid.Empty)
                    {
                        jsonItem.vendorPartNumber = poi.WorkorderItemPartRequestID.ToString(); // It's a temporary thing, this gets converted to v8 request reference when the v8 item is created
                        PoItemPartRequestMap.Add(new poitemtowoitempartrequest() { v7woitempartrequestid = poi.WorkorderItemPartRequestID, v7poid = srcPO.ID });
                    }

                    //grab all the texts from all the items
                    foreach (PurchaseOrderReceipt por in purchaseOrderReceipts)
                    {
                        // Receipt texts are appended each time the outer loop runs, so each PO
                        // line adds them again.
                        if (!string.IsNullOrWhiteSpace(por.Text1))
                            textblock1.Append(por.Text1 + ",");
                        if (!string.IsNullOrWhiteSpace(por.Text2))
                            textblock2.Append(por.Text2 + ",");

                        foreach (PurchaseOrderReceiptItem pori in por.Items)
                        {
                            //item matches PO item
                            if (pori.PurchaseOrderItemID == poi.ID)
                            {
                                //Item cost received
                                jsonItem.receivedCost = pori.ReceiptCost;

                                //serial #s received if any
                                foreach (PartSerial ps in pori.SerialNumbers)
                                {
                                    // Serials are joined with a comma and space, so "A1" and "B2"
                                    // build "A1, B2, ".
                                    serialnumbers.Append(ps.SerialNumber + ", ");
                                }

                                jsonItem.receivedDate = util.DateToV8(pori.Created);
                            }
                        }
                    }

                    //save any serial numbers recorded for later use as import text
                    if (serialnumbers.Length > 0)
                        jsonItem.serials = serialnumbers.ToString().Trim().TrimEnd(',');

                    jitems.Add(jsonItem);
                }
                //Make any notes based on any stored text
                if (textblock1.Length > 0)
                    jsonObj.text1 = textblock1.ToString().TrimEnd(',');
                if (textblock2.Length > 0)
                    jsonObj.text2 = textblock2.ToString().TrimEnd(',');

                jsonObj.items = jitems;

                //Custom fields?
                SetTags(jsonObj, posttags);
                // The custom field map from the schema export converts v7 field values to their v8
                // names.
                if (exportCustomFields)
                {
                    jsonObj.customFields = CustomFieldData(srcPO, customFieldsV7v8Map); //v8 custom field data
                }

                // The response must contain the new record's ID, because the ID map, attachments,
                // wiki update and event log all depend on it.
                dynamic response = await util.PostAsync("purchase-order", jsonObj);
                long id = util.IdFromResponse(response);

                //Now save the ID map so that it can be referenced later
                Addv7v8IdMap(srcPO.ID, id);

                //Export attachments in queue
                await ExportAttachments(purchaseOrder, progress, util.AyaType.PurchaseOrder);

                //Copy the wiki and save it back if there is one
                bool repost = false;
                // The object returned by the server replaces the object that was sent, so the wiki
                // PUT updates the saved record instead of a new payload.
                jsonObj = response.ObjectResponse["data"];
                if (WikiPage.HasWiki(srcPO.ID))
                {
                    jsonObj.wiki = await GetWikiContent(purchaseOrder);
                    repost = true;
                }
                if (repost)
                    await util.PutAsync("purchase-order", jsonObj);


                //--------> Event Log<---------

                util.AyaType eventLogObjectType = util.AyaType.PurchaseOrder;
                long eventLogObjectID = id;
                // Creator and modifier always resolve to some v8 user, even when the original v7
                // user has no mapping.
                long creatorV8UserID = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(srcPO.Creator);
                long modifierV8UserID = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(srcPO.Modifier);
                // The event log entries keep the v7 created and modified times rather than the
                // time of the import.
                await util.EventLog(eventLogObjectType, eventLogObjectID, creatorV8UserID, modifierV8UserID, srcPO.Created, srcPO.Modified);
            }

            // The seed is set to one more than the highest PO number exported, so a new v8 order
            // does not reuse a v7 number; for example, a highest of 40 sets the seed to 41.
            _highestPurchaseOrderNumberExported++;
            await util.PutAsync("global-biz-setting/seeds/26/" + _highestPurchaseOrderNumberExported.ToString());
        }


    }// end of class
}// end of namespace
