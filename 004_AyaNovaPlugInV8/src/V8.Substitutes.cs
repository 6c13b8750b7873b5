using System;
using System.Windows.Forms;
using GZTW.AyaNova.BLL;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Http;
using Newtonsoft.Json.Linq;

using ReverseMarkdown;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows.Forms.VisualStyles;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {

        /// <summary>
        /// Creates an inactive placeholder on the new server for a missing old record and maps the
        /// old id to it. What extraV8Id means depends on the type: the new owner customer id for
        /// Unit, the rate kind for Rate (1 is service, anything else including null is travel), and
        /// it is ignored for all other types.
        /// </summary>
        public async Task CreateSubstitute(Guid id,  //guid of object involved
             RootObjectTypes desiredType,
             long? extraV8Id = null)
        {
            dynamic recordToSubstitute = new JObject();
            // The source guid makes each placeholder name distinct per missing record; Part and
            // Unit reuse it as part number and serial.
            string recordToSubstituteName = MissingDataNamePrefix + " " + id.ToString();
            recordToSubstitute.name = recordToSubstituteName; //every single one has a name field and may be displayed (such as serial/guid input select)
            recordToSubstitute.active = false; //keep all substituted records inactive
            recordToSubstitute.notes = "This object created during v8 migrate as a substitute for a missing linked record in v7";

            string urlType = "";
            switch (desiredType)
            {
                case RootObjectTypes.Part:
                    urlType = "part";
                    recordToSubstitute.partNumber = recordToSubstituteName;//needs part number too
                    break;
                case RootObjectTypes.PartWarehouse:
                    urlType = "part-warehouse";//already has name field
                    break;
                case RootObjectTypes.Customer:
                    urlType = "customer";//already has name field
                    break;
                case RootObjectTypes.Vendor:
                    urlType = "vendor";//already has name field
                    break;
                case RootObjectTypes.HeadOffice:
                    urlType = "head-office";//already has name field
                    break;
                case RootObjectTypes.User:
                    urlType = "user";
                    recordToSubstitute.userType = 1;//needs userType
                    recordToSubstitute.login = util.RandomString();//the server requires a login and password
                    recordToSubstitute.password = util.RandomString();
                    break;
                case RootObjectTypes.Project:
                    urlType = "project";//already has name field
                    break;
                case RootObjectTypes.TaxCode:
                    urlType = "tax-code"; //already has name field
                    break;
                case RootObjectTypes.UnitModel:
                    urlType = "unit-model"; // already has name field
                    break;

                case RootObjectTypes.Unit:
                    urlType = "unit";
                    recordToSubstitute.serial = recordToSubstituteName;//needs serial
                    // A null extraV8Id posts a null customerId.
                    recordToSubstitute.customerId = extraV8Id;//needs customerId (owner)
                    break;
                case RootObjectTypes.WorkOrderStatus:
                    urlType = "work-order-status"; //already has name field
                    break;
                case RootObjectTypes.LoanUnit:
                    urlType = "loan-unit"; // already has name field
                    break;

                //DO NOT SUBSTITUTE MONEY OR DISCOUNTS!!!
                case RootObjectTypes.Rate:
                    //has id as a service rate or travel rate type
                    if (extraV8Id == 1)
                        urlType = "service-rate";
                    else
                        urlType = "travel-rate";
                    break;

                default:
                    // An unlisted type throws before anything is posted, so no placeholder or
                    // mapping is made.
                    throw new Exception("Error: CreateSubstitute (source id: " + id.ToString() + " for type: " + desiredType.ToString() + ") THIS TYPE NOT CODED YET");
            }

            var r = await util.PostAsync(urlType, recordToSubstitute);

            long newV8id = util.IdFromResponse(r);

            // Reached only when the post and id parse succeed; a failure leaves the old id
            // unmapped.
            Addv7v8IdMap(id, newV8id); //means no future searches for it
        }


    }
}
