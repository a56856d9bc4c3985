/*
 * Wraps the portal's group, contact, carrier, member, delivery-cost, order and feedback endpoints
 * as typed async methods. Most methods pack their arguments with PortalRequests.Get and pass them
 * to FastCall along with an endpoint path and their own name, then return that task unchanged.
 * Exports and imports go through FastDownload and FastUpload, each with a fresh transfer Guid and
 * a tuple payload. SendFeedback and GroupVarianceAnalysisUpload run in two steps: a first call
 * returns server IDs, and the follow-up uploads are keyed to those IDs. Two private helpers work
 * on a local project folder rather than the portal.
 */
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Dental.Utils.Project;
using Dental.Utils.WorkTypes.Json;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using Dental.Utils.DataServices;
using Dental.Utils.Models;

namespace Dental.Utils.Portal
{
    public partial class PortalServices
    {
        /// <summary>
        /// Returns false only when the text insert fails. When files are given, their contents are
        /// merged into one temporary file and uploaded under the Guid that the insert returned. The
        /// method's result then depends only on that upload's ServerResult.
        /// </summary>
        public async Task<bool> SendFeedback(bool isProblem, string shortFeedback, string longFeedback, LTSFile[]? files)
        {
            // The returned Guid identifies the new feedback record, and the upload below uses it
            // as its ID so the logs attach to this feedback.
            var result = await FastCall<Guid>("api/Feedback/Insert",
                    PortalRequests.Get(TextFeedback(isProblem, shortFeedback, longFeedback)), nameof(SendFeedback));
            if(!result.Success)
            {
                return false;
            }

            // Only null skips the upload. An empty array still creates, uploads and deletes an
            // empty combined file.
            if(files == null)
            {
                return true;
            }

            var sb = new StringBuilder();
            // Each file adds its name on one line, followed by its text, so the server receives a
            // single document with one section per file in array order.
            foreach (var item in files)
            {
                sb.AppendLine(item.Name);
                sb.AppendLine(await DataStorage.ReadTextFileAsync(item, true, false));
            }

            var folder = await DataStorage.TemporaryFolder.GetLTSAsync();
            // GenerateUniqueName picks a new name if CombinedLogs.txt already exists in the
            // temporary folder, so an earlier leftover copy is never overwritten.
            var file = await folder.CreateFileAsync("CombinedLogs.txt", CreationCollisionOption.GenerateUniqueName);
            await DataStorage.WriteFileAsync(file, sb.ToString());
            var uploadResult = await FastUpload("api/Feedback/Upload",
                    new UploadFileContext(result.Data, null, file, null, file.Name, true), true, false, nameof(SendFeedback));
            // The temporary file is deleted after the upload returns, whatever the upload's result
            // was. PermanentDelete removes it outright instead of moving it to a recycle bin.
            await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
            // Checks the upload's ServerResult rather than a Success flag, so only EResult.Success
            // counts as success.
            return uploadResult.ServerResult == EResult.Success;
        }


        /// <summary>
        /// FastCall deserializes into an unnamed two-element tuple; the element names articles and
        /// groupNames exist only in this method's return type.
        /// </summary>
        public Task<PortalResult<(List<Article> articles, List<string> groupNames)>> GetGroupArticles(Guid groupID)
        {
            return FastCall<(List<Article>, List<string>)>("api/Group/GetArticleList", PortalRequests.Get(groupID),nameof(GetGroupArticles));
        }

        public Task<PortalResult<List<ArticleSpecificMapping>>> GetArticleSpecificMappings(Guid groupId,Guid articleId)
        {
            return FastCall<List<ArticleSpecificMapping>>("api/Group/GetArticleSpecificMappings", PortalRequests.Get(groupId, articleId), nameof(GetArticleSpecificMappings));
        }

        public Task<PortalResult> SetArticleSpecificMappings(Guid groupId, Guid articleId, List<ArticleSpecificMapping> mappings)
        {
            return FastCall("api/Group/SetArticleSpecificMappings", PortalRequests.Get(groupId, articleId,mappings), nameof(SetArticleSpecificMappings));
        }


        /// <summary>
        /// Returns a list of Guid and string pairs from the ExistsEx endpoint, not a flag, so an
        /// email can match more than one entry.
        /// </summary>
        public Task<PortalResult<List<(Guid, string)>>> GroupExists(string email)
        {
            return FastCall<List<(Guid, string)>>("api/Group/ExistsEx",PortalRequests.Get(email),nameof(GroupExists));
        }

        /// <summary>
        /// A null sinceUTC asks for the list without a time filter. Every list call here that takes
        /// sinceUTC sends it followed by a literal true.
        /// </summary>
        public Task<PortalResult<List<Group>>> Groups(DateTime? sinceUTC = null)
        {
            return FastCall<List<Group>>("api/Group/List", PortalRequests.Get(sinceUTC, true), nameof(Groups));
        }

        public Task<PortalResult<Group>> Group(Guid groupID)
        {
            return FastCall<Group>("api/Group/Get", PortalRequests.Get(groupID), nameof(Group));
        }

        /// <summary>
        /// Builds a new Group locally before sending it. NickName is the trimmed name with each run
        /// of whitespace replaced by one dot, so "  Smile  Dental Lab " becomes "Smile.Dental.Lab",
        /// while DisplayName keeps the name exactly as passed. A null name throws at Trim before
        /// any request is made.
        /// </summary>
        public Task<PortalResult<Group>> GroupAdd(string name, string info, string licenseKey, bool orderingWithoutPrices = false)
        {
            var group = new Group();
            group.NickName.Set(Regex.Replace(name.Trim(), @"\s+", "."));
            group.DisplayName.Set(name);
            group.Info.Set(info);
            group.OrderingWithoutPrices.Set(orderingWithoutPrices);
            // The license key travels beside the group object instead of inside it.
            return FastCall<Group>("api/Group/Add", PortalRequests.Get(group, licenseKey), nameof(GroupAdd));
        }

        public Task<PortalResult<Group>> GroupSet(Group data)
        {
            return FastCall<Group>("api/Group/Set", PortalRequests.Get(data), nameof(GroupSet));
        }

        public Task<PortalResult> GroupDelete(Guid groupID)
        {
            return FastCall("api/Group/Delete", PortalRequests.Get(groupID), nameof(GroupDelete));
        }

        public Task<PortalResult> GroupSync(Guid groupID)
        {
            return FastCall("api/Group/Sync", PortalRequests.Get(groupID), nameof(GroupSync));
        }

        public Task<PortalResult> SetPickupService(Guid groupID, bool hasPickupService)
        {
            return FastCall("api/Group/SetPickupService", PortalRequests.Get(groupID, hasPickupService), nameof(SetPickupService));
        }

        public Task<PortalResult<bool>> HasPickupService(Guid groupID)
        {
            return FastCall<bool>("api/Group/HasPickupService", PortalRequests.Get(groupID), nameof(HasPickupService));
        }

        public Task<PortalResult<bool>> IsOrderingWithoutPrices(Guid groupID)
        {
            return FastCall<bool>("api/Group/IsOrderingWithoutPrices", PortalRequests.Get(groupID), nameof(IsOrderingWithoutPrices));
        }

        public Task<PortalResult> GroupSetAutomaticOrderForward(Guid groupID, AutoOrderForward aof)
        {
            return FastCall("api/Group/SetAutomaticOrderForward", PortalRequests.Get(groupID, aof), nameof(GroupSetAutomaticOrderForward));
        }


        public Task<PortalResult<List<Carrier>>> GroupCarriers(Guid groupID,DateTime? sinceUTC=null)
        {
            return FastCall<List<Carrier>>("api/Group/CarrierList", PortalRequests.Get(groupID, sinceUTC,true), nameof(GroupCarriers));
        }

        /// <summary>
        /// Fetches one carrier by its own ID, with no group ID.
        /// </summary>
        private Task<PortalResult<Carrier>> GroupCarrier(Guid carrierID)
        {
            return FastCall<Carrier>("api/Group/CarrierGet", PortalRequests.Get(carrierID), nameof(GroupCarrier));
        }

        /// <summary>
        /// Overwrites the carrier's ID with a new Guid on the caller's own object before sending,
        /// so any ID it already held is lost and the caller sees the new one.
        /// </summary>
        public Task<PortalResult<Carrier>> GroupCarrierAdd(Guid groupID, Carrier carrier)
        {
            carrier.ID.Set(Guid.NewGuid());
            return FastCall<Carrier>("api/Group/CarrierAdd", PortalRequests.Get(groupID, carrier), nameof(GroupCarrierAdd));
        }

        /// <summary>
        /// Unlike GroupCarrierAdd, the ID is left as it is, so the carrier must already carry the
        /// ID of an existing record.
        /// </summary>
        public Task<PortalResult<Carrier>> GroupCarrierSet(Guid groupID, Carrier carrier)
        {
            return FastCall<Carrier>("api/Group/CarrierSet", PortalRequests.Get(groupID, carrier), nameof(GroupCarrierSet));
        }

        public Task<PortalResult> GroupCarrierDelete(Guid carrierID)
        {
            return FastCall("api/Group/CarrierDelete", PortalRequests.Get(carrierID), nameof(GroupCarrierDelete));
        }

        public Task<PortalResult<Address>> GroupContactAddressAdd(Guid contactID, Address address)
        {
            return FastCall<Address>("api/Group/ContactAddressAdd", PortalRequests.Get(contactID,address), nameof(GroupContactAddressAdd));
        }

        public Task<PortalResult> GroupContactAddressDelete(Guid contactID, Guid addressID)
        {
            return FastCall("api/Group/ContactAddressDelete", PortalRequests.Get(contactID,addressID), nameof(GroupContactAddressDelete));
        }

        public Task<PortalResult<List<Contact>>> GroupContacts(Guid groupID,DateTime? sinceUTC=null)
        {
            return FastCall<List<Contact>>("api/Group/ContactList", PortalRequests.Get(groupID, sinceUTC,true), nameof(GroupContacts));
        }

        public Task<PortalResult<List<Contact>>> GroupContactMemberList(Guid groupID, Guid contactID)
        {
            return FastCall<List<Contact>>("api/Group/ContactMemberList", PortalRequests.Get(groupID, contactID), nameof(GroupContactMemberList));
        }

        /// <summary>
        /// Shared by the two public GroupContact overloads below, each of which passes exactly one
        /// of contactID or email and leaves the other null.
        /// </summary>
        private Task<PortalResult<Contact>> GroupContact(Guid groupID, Guid? contactID, string? email)
        {
            return FastCall<Contact>("api/Group/ContactGet", PortalRequests.Get(groupID, contactID,email), nameof(GroupContact));
        }

        public Task<PortalResult<Contact>> GroupContact(Guid groupID,Guid contactID)
        {
            return GroupContact(groupID, contactID, null);
        }

        public Task<PortalResult<Contact>> GroupContact(Guid groupID, string email)
        {
            return GroupContact(groupID,null, email);
        }

        /// <summary>
        /// With a null contact, only the email is sent. Otherwise the contact gets a new
        /// client-side Guid on the caller's object, the same as carriers do.
        /// </summary>
        public Task<PortalResult<Contact>> GroupContactAdd(Guid groupID,string? email,Contact? contact)
        {
            contact?.ID.Set(Guid.NewGuid());
            return FastCall<Contact>("api/Group/ContactAdd", PortalRequests.Get(groupID, email,contact), nameof(GroupContactAdd));
        }

        public Task<PortalResult<Contact>> GroupContactAdd(Guid groupID, Contact contact)
        {
            return GroupContactAdd(groupID, null, contact);
        }

        /// <summary>
        /// Returns an optional contact ID plus one (email, code, errormessage) triple per reported
        /// address. The ten arguments are sent positionally, so reordering them in the Get call
        /// changes what the endpoint receives.
        /// </summary>
        public Task<PortalResult<(Guid? contactID, List<(string email,string code, string errormessage)>)>> GroupContactInvite(Guid groupID, string orgDisplayName, List<string> emails, Guid salesChannelID, string customerNumber, Guid pricelistID, bool includeTax, MailTemplate mailTemplate, string language, bool force)
        {
            return FastCall<(Guid? contactID, List<(string, string, string)>)>("api/Group/ContactInvite", PortalRequests.Get(groupID,orgDisplayName,emails,salesChannelID, customerNumber, pricelistID, includeTax,mailTemplate,language, force), nameof(GroupContactInvite));
        }

        /// <summary>
        /// The contact may be null, in which case only the group and contact IDs are sent.
        /// </summary>
        private Task<PortalResult<Contact>> GroupContactSet(Guid groupID,Guid contactID,Contact? contact)
        {
            return FastCall<Contact>("api/Group/ContactSet", PortalRequests.Get(groupID,contactID, contact), nameof(GroupContactSet));
        }

        public Task<PortalResult<Contact>> GroupContactSet(Guid groupID, Guid contactID)
        {
            return GroupContactSet(groupID, contactID, null);
        }

        /// <summary>
        /// Takes the contact ID from contact.ID.Value, so the contact must already have its ID set,
        /// for example from GroupContactAdd.
        /// </summary>
        public Task<PortalResult<Contact>> GroupContactSet(Guid groupID, Contact contact)
        {
            return GroupContactSet(groupID, contact.ID.Value, contact);
        }

        public Task<PortalResult> GroupContactDelete(Guid groupID, Guid contactID)
        {
            return FastCall("api/Group/ContactDelete", PortalRequests.Get(groupID, contactID), nameof(GroupContactDelete));
        }

        public Task<PortalResult<Contact>> GroupContactConvert(Guid groupID, Guid contactID, string email, MailTemplate emailTemplate)
        {
            return FastCall<Contact>("api/Group/ContactConvertToReal", PortalRequests.Get(groupID, contactID, email,emailTemplate), nameof(GroupContactConvert));
        }

        /// <summary>
        /// Downloads the exported contact CSV into csvFolder under csvFile. A fresh Guid labels the
        /// transfer, and the group ID and field separator go as the tuple payload.
        /// </summary>
        public Task<PortalResult> GroupContactExport(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep)
        {
            return FastDownload(false, "api/Group/ContactExportExt",
                new DownloadFileContextWithPayload<(Guid groupID, char fieldSep)>(Guid.NewGuid(), null, csvFolder, csvFile, 
                    null, 0, csvFile, (groupID, fieldSep)), nameof(GroupContactExport));
        }

        /// <summary>
        /// Uploads csvFile under its own name with a fresh transfer Guid, sending the group ID and
        /// field separator as the payload.
        /// </summary>
        public Task<PortalResult> GroupContactImport(Guid groupID, LTSFile csvFile, char fieldSep)
        {
            return FastUpload("api/Group/ContactImportExt",
                new UploadFileContextWithPayload<(Guid groupID, char fieldSep)>(Guid.NewGuid()
                    , null, csvFile, null, csvFile.Name, (groupID, fieldSep), true), false, nameof(GroupContactImport));
        }

        /// <summary>
        /// Returns the contact's pricelist ID and a flag for a missing article price.
        /// </summary>
        public Task<PortalResult<(Guid pricelistID, bool missingArticlePrice)>> GroupContactPricelistID(Guid groupID, Guid contactID)
        {
            return FastCall<(Guid pricelistID, bool missingArticlePrice)>("api/Group/GetPricelistID", PortalRequests.Get(groupID, contactID), nameof(GroupContactPricelistID));
        }

        public Task<PortalResult<List<DeliveryCosts>>> GroupDeliveryCosts(Guid groupID, DateTime? sinceUTC = null)
        {
            return FastCall<List<DeliveryCosts>>("api/Group/DeliveryCosts", PortalRequests.Get(groupID, sinceUTC,true), nameof(GroupDeliveryCosts));
        }

        public Task<PortalResult<DeliveryCosts>> DeliveryCostsForCountry(Guid groupID, Guid countryID)
        {
            return FastCall<DeliveryCosts>("api/Group/DeliveryCostsGet", PortalRequests.Get(groupID, countryID), nameof(DeliveryCostsForCountry));
        }

        public Task<PortalResult<DeliveryCosts>> DeliveryCostsSet(Guid groupID, DeliveryCosts deliveryCosts)
        {
            return FastCall<DeliveryCosts>("api/Group/DeliveryCostsSet", PortalRequests.Get(groupID, deliveryCosts), nameof(DeliveryCostsSet));
        }

        /// <summary>
        /// Same sinceUTC, true pattern as the other list calls.
        /// </summary>
        public Task<PortalResult<List<User>>> GroupMembers(Guid groupID, DateTime? sinceUTC = null)
        {
            return FastCall<List<User>>("api/Group/MemberList", PortalRequests.Get(groupID, sinceUTC,true), nameof(GroupMembers));
        }

        private Task<PortalResult<User>> GroupMember(Guid groupID, Guid memberID)
        {
            return FastCall<User>("api/Group/MemberGet", PortalRequests.Get(groupID, memberID), nameof(GroupMember));
        }

        public Task<PortalResult<User>> GroupMemberAdd(Guid groupID, Guid userID,EUserRole role, string? comments)
        {
            return FastCall<User>("api/Group/MemberAdd", PortalRequests.Get(groupID, userID,role,comments), nameof(GroupMemberAdd));
        }

        public Task<PortalResult<User>> GroupMemberSet(Guid groupID, Guid memberID, EUserRole role, string? comments)
        {
            return FastCall<User>("api/Group/MemberSet", PortalRequests.Get(groupID, memberID, role, comments), nameof(GroupMemberSet));
        }

        public Task<PortalResult> GroupMemberDelete(Guid groupID, Guid memberID)
        {
            return FastCall("api/Group/MemberDelete", PortalRequests.Get(groupID, memberID), nameof(GroupMemberDelete));
        }

        /// <summary>
        /// Returns one page of orders plus recordCount as a separate number.
        /// </summary>
        public Task<PortalResult<(List<Order> orders, int recordCount)>> GroupOrdersOverview(Guid groupID,bool fetchActive, DateTime? sinceUTC = null)
        {
            return FastCall<(List<Order>, int)>("api/Group/FilteredOrderOverviewExV2", PortalRequests.Get(groupID, fetchActive,sinceUTC,true), nameof(GroupOrdersOverview));
        }

        /// <summary>
        /// The request order differs from the parameter order: sinceUTC and true come before
        /// startUTC and endUTC in the Get call.
        /// </summary>
        public Task<PortalResult<(List<Order> orders, int recordCount)>> GroupOrdersOverviewTimeframe(Guid groupID, bool fetchActive, DateTime? startUTC, DateTime? endUTC, DateTime? sinceUTC = null)
        {
            return FastCall<(List<Order>, int)>
                ("api/Group/FilteredOrderOverviewTimeframeV2", PortalRequests.Get(groupID, fetchActive,sinceUTC,true,startUTC,endUTC), nameof(GroupOrdersOverviewTimeframe));
        }

        public Task<PortalResult<Order>> GroupOrder(Guid orderID)
        {
            return FastCall<Order>("api/Group/OrderGet", PortalRequests.Get(orderID), nameof(GroupOrder));
        }

        /// <summary>
        /// The checkout result is a string from the OrderCheckoutExt endpoint.
        /// </summary>
        public Task<PortalResult<string>> GroupOrderCheckout(Guid orderID)
        {
            return FastCall<string>("api/Group/OrderCheckoutExt", PortalRequests.Get(orderID), nameof(GroupOrderCheckout));
        }

        public Task<PortalResult> GroupOrderCheckin(Guid orderID)
        {
            return FastCall("api/Group/OrderCheckin", PortalRequests.Get(orderID), nameof(GroupOrderCheckin));
        }

        /// <summary>
        /// Makes the project stored in the folder carry the order's project ID, using
        /// order.ProjectID when set and order.ID otherwise. Returns false if no project loads.
        /// Returns true without writing when the IDs already match, and true after rewriting them
        /// otherwise.
        /// </summary>
        private async Task<bool> UpdateManager360IDAsync(LTSFolder folder, Order order)
        {
            var project = await Dental.Utils.Project.ProjectUtils.LoadProject(folder);

            // Example: ProjectID null and ID X gives X, while ProjectID Y gives Y whatever ID
            // holds.
            var orderProjectID = order.ProjectID?.Value ?? order.ID.Value;

            if (project == null) { return false; }
            if (project.Id.Value == orderProjectID) { return true; }

            // The ID change and the call to the supplied delegate both happen inside
            // PerformIOAsync's callback, not before it. A project with a matching ID never reaches
            // this point.
            await Core.ProjectFile.PerformIOAsync(async sf =>
            {
                project.Id.Set(orderProjectID);
                await sf(project, null, null, true);
            });

            return true;
        }

        /// <summary>
        /// Picks a worktype definition by family name and passes it, with the lock flag and folder,
        /// to LoadOrConvertProject. If no matching worktype is found, it does nothing and reports
        /// nothing.
        /// </summary>
        private async Task CreateManager360FileAsync(bool alreadyLocked, LTSFolder folder)
        {
            var appMode = Resources.AppModeProperty.Value;
            // The resource key is built from the current app mode: a mode of Lab would give the
            // key Lab_DefaultWorktype.
            var wtdName = Resources.GetString($"{appMode}_DefaultWorktype");
            var worktype = WorktypeConfigDataService.GetWorktypeDefinitions().FirstOrDefault(o => o.FamilyName.Value == wtdName);

            // A mode with no matching worktype falls back to the general CAD default. The
            // definitions are fetched again for this second lookup.
            if (worktype == null)
            {
                wtdName = Resources.GetString("GeneralCADDefaultWorktype");
                worktype = WorktypeConfigDataService.GetWorktypeDefinitions().FirstOrDefault(o => o.FamilyName.Value == wtdName);
            }

            if (worktype != null)
            {
                await Dental.Utils.Project.ProjectUtils.LoadOrConvertProject(alreadyLocked,folder, worktype);
            }
        }

        public Task<PortalResult<List<OrderLog>>> GroupOrderLogs(Guid cadID)
        {
            return FastCall<List<OrderLog>>("api/Group/OrderLogs", PortalRequests.Get(cadID), nameof(GroupOrderLogs));
        }

        public Task<PortalResult> GroupOrderSet(Order order)
        {
            return FastCall("api/Group/OrderSet", PortalRequests.Get(order), nameof(GroupOrderSet));
        }

        public Task<PortalResult> GroupOrderDelete(Guid orderID)
        {
            return FastCall("api/Group/OrderDelete", PortalRequests.Get(orderID), nameof(GroupOrderDelete));
        }

        /// <summary>
        /// The three order exports share one payload shape of group, field separator, decimal
        /// separator and an optional date range. Only the endpoint differs.
        /// </summary>
        public Task<PortalResult> GroupOrderExport(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep, char decimalSep, DateTime? exStartDate, DateTime? exEndDate)
        {
            return FastDownload(false, "api/Group/OrderExportExt",
                new DownloadFileContextWithPayload<(Guid groupID, char fieldSep, char decimalSep, DateTime? exStartDate, DateTime? exEndDate)>(Guid.NewGuid(), null, csvFolder, csvFile,
                    null, 0, csvFile, (groupID, fieldSep, decimalSep, exStartDate, exEndDate)), nameof(GroupOrderExport));
        }

        public Task<PortalResult> GroupOrderExportZalnotor(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep, char decimalSep, DateTime? exStartDate, DateTime? exEndDate)
        {
            return FastDownload(false, "api/Group/OrderExportZalnotorExt",
                new DownloadFileContextWithPayload<(Guid groupID, char fieldSep, char decimalSep, DateTime? exStartDate, DateTime? exEndDate)>(Guid.NewGuid(), null, csvFolder, csvFile,
                    null, 0, csvFile, (groupID, fieldSep, decimalSep, exStartDate, exEndDate)), nameof(GroupOrderExportZalnotor));
        }

        public Task<PortalResult> GroupOrderExportSAGE(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep, char decimalSep, DateTime? exStartDate, DateTime? exEndDate)
        {
            return FastDownload(false, "api/Group/OrderExportSAGE",
                new DownloadFileContextWithPayload<(Guid groupID, char fieldSep, char decimalSep, DateTime? exStartDate, DateTime? exEndDate)>(Guid.NewGuid(), null, csvFolder, csvFile,
                    null, 0, csvFile, (groupID, fieldSep, decimalSep, exStartDate, exEndDate)), nameof(GroupOrderExportSAGE));
        }

        /// <summary>
        /// The flag is inverted before sending: true for qualityControlByOtherGroup sends false,
        /// and false sends true.
        /// </summary>
        public Task<PortalResult<Order>> GroupOrderForward(Guid orderID, Guid contactID, bool qualityControlByOtherGroup)
        {
            return FastCall<Order>("api/Group/OrderForwardExt", PortalRequests.Get(orderID, contactID, !qualityControlByOtherGroup), nameof(GroupOrderForward));
        }

        public Task<PortalResult> GroupOrderForwardCancel(Guid orderID)
        {
            return FastCall("api/Group/OrderForwardCancel", PortalRequests.Get(orderID), nameof(GroupOrderForwardCancel));
        }

        /// <summary>
        /// All six values are sent positionally in the order shown.
        /// </summary>
        public Task<PortalResult<Order>> GroupOrderChangeCustomer(Guid orderID, Guid contactID, Guid orderedByID, Guid deliveryAddessID, EDeliveryMethod deliveryMethod, bool provideHardcopyPrintouts)
        {
            return FastCall<Order>("api/Group/OrderChangeCustomer", PortalRequests.Get(orderID, contactID, orderedByID, deliveryAddessID, deliveryMethod, provideHardcopyPrintouts), nameof(GroupOrderChangeCustomer));
        }

        public Task<PortalResult> GroupOrderChangeQualityControlGroup(Guid orderID)
        {
            return FastCall("api/Group/OrderChangeQualityControlGroup", PortalRequests.Get(orderID), nameof(GroupOrderChangeQualityControlGroup));
        }


        /// <summary>
        /// First asks the server to prepare the upload, sending orderCadID and the proposed file
        /// list, and gets back file records with server IDs. It then uploads the matching local
        /// file from the folder for each record, and merges the outcome into the returned result.
        /// </summary>
        public async Task<PortalResult<List<File>?>> GroupVarianceAnalysisUpload(Guid orderID, Guid orderCadID, LTSFolder folder, List<File>? files)
        {

            var ret = await FastCall<List<File>?>("api/Group/PrepareVarianceAnalysisUpload", PortalRequests.Get(orderCadID, files), nameof(GroupVarianceAnalysisUpload));
            // When the prepare step fails or returns no files, its result is returned unchanged
            // and nothing is uploaded.
            if (ret.ServerResult == EResult.Success && ret.Data?.Any() == true)
            {
                var uploads = new List<UploadFileContext>();
                foreach (var f in ret.Data)
                {
                    var fName = f.FileName.Value;
                    try
                    {
                        // Each upload uses the server's file ID and a ProjectFileID built from
                        // orderID in both positions. The local file is found in the folder by the
                        // FileName the server returned.
                        uploads.Add(new UploadFileContext(f.ID.Value, new ProjectFileID(orderID, orderID), await folder.GetFileAsync(fName), null, fName, false));
                    }
                    catch (Exception e)
                    {
                        RunningLog.Instance.LogException(e);
                        // A file that cannot be opened is logged and marks the result ClientError.
                        // The loop keeps going, so the remaining files are still uploaded.
                        ret.ServerResult = EResult.ClientError;
                    }
                }
                // All collected contexts go in one FastUploads call; if every lookup failed, that
                // list is empty.
                var rcAll = await FastUploads("api/Group/VarianceAnalysisUpload", uploads, false, true, nameof(GroupVarianceAnalysisUpload));
                // Worst merges the prepare-and-lookup result with the upload result, so a
                // ClientError set above is not simply replaced by the upload's outcome.
                ret.ServerResult = Worst(ret.ServerResult, rcAll.ServerResult);
            }
            return ret;
        }

    }
}
