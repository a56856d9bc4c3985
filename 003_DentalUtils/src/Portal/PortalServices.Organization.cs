/*
 * Client calls for a portal service covering organizations, addresses, business partners,
 * contacts, members, parent organizations, orders, article and translation CSV transfers, credits
 * and projects. Most methods forward to FastCall with a route string and a request built by
 * PortalRequests.Get. Credits and CAD logging go through APIService.Instance instead. Translations
 * are cached in _orgTranslationCache, and a successful import can refresh that cache. Project
 * uploads and downloads work in two steps: a Prepare call returns the file list, then the files
 * are transferred one by one.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.System.Profile;

using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.SuiteAPI;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.Themes;
using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.Portal
{
    public partial class PortalServices
    {
        /// <summary>
        /// Builds an identifier of the form "Source:Base64(Id bytes)" from the Windows publisher
        /// system ID. Any exception is logged through RunningLog and turned into a null return, so
        /// callers must handle null.
        /// </summary>
        private string? GetSystemID()
        {
            try
            {
                var sysInfo = SystemIdentification.GetSystemIdForPublisher();
                return $"{sysInfo.Source}:{Convert.ToBase64String(sysInfo.Id.ToArray())}";
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0} -> Error: {1}", nameof(GetSystemID), ex);
            }
            return null;
        }
        /// <summary>
        /// Reads the device friendly name from EasClientDeviceInformation. Like GetSystemID, it
        /// logs any failure and returns null instead of throwing.
        /// </summary>
        private string? GetMachineName()
        {
            try
            {
                var ret = new EasClientDeviceInformation().FriendlyName;
                return ret;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0} -> Error: {1}", nameof(GetMachineName), ex);
            }
            return null;
        }
        /// <summary>
        /// Resolves the subject and body from resources named "PortalMail_{name}-Subject" and
        /// "PortalMail_{name}-Body". For example, "X" reads "PortalMail_X-Subject". A missing key
        /// gives an empty string instead of failing.
        /// </summary>
        private MailTemplate? LoadMailTemplate(string mailTemplate)
        {
            var brandName = Resources.GetString("BrandName");
            var productSuite = Resources.GetString("ProductSuite");

            var template = new MailTemplate();
            // Only the subject gets the product suite name in place of {0}. The body on the next
            // line gets the brand name instead.
            template.Subject.Set(Resources.GetStringOrDefault($"PortalMail_{mailTemplate}-Subject", "").Replace("{0}", productSuite), false, true, true);
            template.Body.Set(Resources.GetStringOrDefault($"PortalMail_{mailTemplate}-Body", "").Replace("{0}", brandName), false, true, true);

            // A blank or whitespace template name gives null even though lookups already ran, so
            // callers get either a filled template or null.
            if (string.IsNullOrWhiteSpace(mailTemplate))
            {
                return null;
            }

            return template;
        }

        /// <summary>
        /// The address calls are thin wrappers. PortalRequests.Get packs the arguments, and
        /// FastCall posts them to the named route and returns the typed result.
        /// </summary>
        public Task<PortalResult<List<Address>>> OrgAddressList(Guid orgID)
            => FastCall<List<Address>>("api/Org/AddressList", PortalRequests.Get(orgID));
        public Task<PortalResult<Address>> OrgAddressAdd(Address address)
            => FastCall<Address>("api/Org/AddressAdd", PortalRequests.Get(address));
        public Task<PortalResult> OrgAddressDelete(Guid addressID)
            => FastCall("api/Org/AddressDelete", PortalRequests.Get(addressID));
        /// <summary>
        /// Returns a list of (Guid, string) pairs for the given email address.
        /// </summary>
        public Task<PortalResult<List<(Guid, string)>>> OrgExists(string email)
            => FastCall<List<(Guid, string)>>("api/Org/Exists", PortalRequests.Get(email));

        public Task<PortalResult<Organization>> Organizations()
            => FastCall<Organization>("api/Org/List", PortalRequests.Get());
        public Task<PortalResult<Organization>> Organization()
            => FastCall<Organization>("api/Org/Get", PortalRequests.Get());
        public Task<PortalResult<Organization>> OrgAdd(Organization org)
            => FastCall<Organization>("api/Org/Add", PortalRequests.Get(org));
        public Task<PortalResult<Organization>> OrgSet(Organization data)
            => FastCall<Organization>("api/Org/Set", PortalRequests.Get(data));
        public Task<PortalResult> OrgDelete()
            => FastCall("api/Org/Delete", PortalRequests.Get());

        /// <summary>
        /// Passes false as the second request argument, where the contact, member and order lists
        /// pass true with sinceUTC.
        /// </summary>
        public Task<PortalResult<List<Contact>>> BusinessPartners(DateTime? sinceUTC = null)
            => FastCall<List<Contact>>("api/Org/BusinessPartnerList", PortalRequests.Get(sinceUTC, false));
        // Remark: just needed for import to convert id to own data
        private Task<PortalResult<Contact>> BusinessPartner(Guid partnerID)
            => FastCall<Contact>("api/Org/BusinessPartnerGet", PortalRequests.Get(partnerID));
        /// <summary>
        /// Sends the partner ID and plain username and password values together in one request.
        /// </summary>
        public Task<PortalResult<Contact>> BusinessPartnerAdd(Guid partnerID)
            => FastCall<Contact>("api/Org/BusinessPartnerAdd", PortalRequests.Get(partnerID));
        public Task<PortalResult> BusinessPartnerLogin(Guid partnerID, string username, string password)
            => FastCall("api/Org/BusinessPartnerLogin", PortalRequests.Get(partnerID, username, password));
        public Task<PortalResult<Contact>> BusinessPartnerSet(Guid partnerID, Guid memberID)
            => FastCall<Contact>("api/Org/BusinessPartnerSet", PortalRequests.Get(partnerID, memberID));
        public Task<PortalResult> BusinessPartnerDelete(Guid partnerID)
            => FastCall("api/Org/BusinessPartnerDelete", PortalRequests.Get(partnerID));

        /// <summary>
        /// Lists contacts, optionally limited by sinceUTC. A null value is passed through
        /// unchanged.
        /// </summary>
        public Task<PortalResult<List<Contact>>> OrgContacts(DateTime? sinceUTC = null)
            => FastCall<List<Contact>>("api/Org/ContactList", PortalRequests.Get(sinceUTC, true));
        // Remark: just needed for import to convert id to own data
        private Task<PortalResult<Contact>> OrgContact(Guid contactID)
            => FastCall<Contact>("api/Group/ContactGet", PortalRequests.Get(contactID));
        /// <summary>
        /// Puts an empty string first in the request, ahead of the optional contact and the
        /// confirmation flag. The contact itself may be null.
        /// </summary>
        public Task<PortalResult<Contact>> OrgContactAdd(Contact? contact = null, bool forceConfirmation = false)
            => FastCall<Contact>("api/Org/ContactAdd", PortalRequests.Get("", contact, forceConfirmation));
        public Task<PortalResult<Contact>> OrgContactSet(Guid contactID, Contact? contact = null)
            => FastCall<Contact>("api/Org/ContactSet", PortalRequests.Get(contactID, contact));
        public Task<PortalResult> OrgContactDelete(Guid contactID)
            => FastCall("api/Org/ContactDelete", PortalRequests.Get(contactID));

        /// <summary>
        /// The credits and CAD calls bypass PortalRequests. They send the model object directly
        /// through APIService.Instance and return APIResult types, not PortalResult.
        /// </summary>
        public Task<APIResult<bool>> OrgUseCredits(ProjectCreditsV1 projectCreditsV1)
            => APIService.Instance.FastCall<bool>($"SuiteAPI/Credits/UseCreditsV1", projectCreditsV1);
        public Task<APIResult<GetCreditsV1>> OrgGetCredits(ProjectCreditsV1 projectCreditsV1)
            => APIService.Instance.FastCall<GetCreditsV1>($"SuiteAPI/Credits/GetCreditsV1", projectCreditsV1);
        /// <summary>
        /// Uses FastCallList, so the result is an APIResults collection of credit entries.
        /// </summary>
        public Task<APIResults<Models.Credits>> OrgListCredits(DateTime? sinceUTC)
            => APIService.Instance.FastCallList<Models.Credits>($"SuiteAPI/Credits/ListCreditsV1", sinceUTC);
        public Task<APIResult<bool>> LogCadExport(CadExport cadExport)
            => APIService.Instance.FastCall<bool>($"SuiteAPI/Cad/LogCadExport", cadExport);

        /// <summary>
        /// Member listing follows the same sinceUTC-plus-true pattern as the contact and order
        /// lists.
        /// </summary>
        public Task<PortalResult<List<User>>> OrgMembers(DateTime? sinceUTC = null)
            => FastCall<List<User>>("api/Org/MemberList", PortalRequests.Get(sinceUTC, true));
        // Remark: just needed for import to convert id to own data
        private Task<PortalResult<User>> OrgMember(Guid memberID)
            => FastCall<User>("api/Org/MemberGet", PortalRequests.Get(memberID));
        /// <summary>
        /// Shared worker for both public OrgMemberAdd overloads. Each overload fills exactly one of
        /// userID or email and passes null for the other.
        /// </summary>
        private Task<PortalResult<User>> OrgMemberAdd(Guid? userID, string? email, EUserRole role, string? comments)
            => FastCall<User>("api/Org/MemberAdd", PortalRequests.Get(userID, email, role, comments));
        public Task<PortalResult<User>> OrgMemberAdd(Guid userID, EUserRole role, string? comments)
            => OrgMemberAdd(userID, null, role, comments);
        public Task<PortalResult<User>> OrgMemberAdd(string email, EUserRole role, string? comments)
            => OrgMemberAdd(null, email, role, comments);
        /// <summary>
        /// canOrder defaults to null, so callers can change the role and comments without sending
        /// an order permission value.
        /// </summary>
        public Task<PortalResult<User>> OrgMemberSet(Guid memberID, EUserRole role, string? comments, bool? canOrder = null)
            => FastCall<User>("api/Org/MemberSet", PortalRequests.Get(memberID, role, comments, canOrder));
        public Task<PortalResult> OrgMemberDelete(Guid memberID)
            => FastCall("api/Org/MemberDelete", PortalRequests.Get(memberID));
        /// <summary>
        /// Requests membership by organization ID or by name. The two overloads below each supply
        /// one and leave the other null.
        /// </summary>
        public Task<PortalResult<User>> OrgMemberRequest(Guid? orgID, string? orgName)
            => FastCall<User>("api/Org/MemberRequest", PortalRequests.Get(orgID, orgName));
        public Task<PortalResult<User>> OrgMemberRequest(Guid orgID)
            => OrgMemberRequest(orgID, null);
        public Task<PortalResult<User>> OrgMemberRequest(string orgName)
            => OrgMemberRequest(null, orgName);
        /// <summary>
        /// Takes no arguments, so the request is built from an empty PortalRequests.Get.
        /// </summary>
        public Task<PortalResult> OrgMemberRefuse()
            => FastCall("api/Org/MemberRefuse", PortalRequests.Get());

        /// <summary>
        /// Order overview calls send sinceUTC followed by true, matching the other list calls.
        /// </summary>
        public Task<PortalResult<List<Order>>> OrgOrdersOverview(DateTime? sinceUTC = null)
            => FastCall<List<Order>>("api/Org/OrderOverview", PortalRequests.Get(sinceUTC, true));
        /// <summary>
        /// Appends startUTC and endUTC after the sinceUTC and true pair. Keep this order, because
        /// the values are positional.
        /// </summary>
        public Task<PortalResult<List<Order>>> OrgOrdersOverviewTimeframe(DateTime startUTC, DateTime endUTC, DateTime? sinceUTC = null)
            => FastCall<List<Order>>("api/Org/OrderOverviewTimeframe", PortalRequests.Get(sinceUTC, true, startUTC, endUTC));
        public Task<PortalResult<List<Order>>> OrgOrders(DateTime? sinceUTC = null)
            => FastCall<List<Order>>("api/Org/OrderList", PortalRequests.Get(sinceUTC, true));
        public Task<PortalResult<Order>> OrgOrder(Guid orderID)
            => FastCall<Order>("api/Org/OrderGet", PortalRequests.Get(orderID));

        /// <summary>
        /// The parent calls accept either an organization ID or a name, and the name defaults to
        /// null.
        /// </summary>
        public Task<PortalResult> OrgParentAdd(Guid? orgID, string? orgName = null)
            => FastCall("api/Org/ParentAdd", PortalRequests.Get(orgID, orgName));
        public Task<PortalResult> OrgParentSet(Guid? orgID, string? orgName = null)
            => FastCall("api/Org/ParentSet", PortalRequests.Get(orgID, orgName));
        public Task<PortalResult> OrgParentDelete(Guid? orgID, string? orgName = null)
            => FastCall("api/Org/ParentDelete", PortalRequests.Get(orgID, orgName));

        /// <summary>
        /// Uploads the CSV under a fresh Guid for each call and uses the file's own name as the
        /// upload name. The org ID and both separator characters travel as a tuple payload.
        /// </summary>
        public Task<PortalResult> OrgImportArticles(Guid orgID, LTSFile csvFile, char fieldSep, char decimalSep)
            => FastUpload("api/Org/ImportArticlesExt", new UploadFileContextWithPayload<(Guid orgID, char fieldSep, char decimalSep)>
            (
                Guid.NewGuid(),
                null,
                csvFile,
                null,
                csvFile.Name,
                (orgID, fieldSep, decimalSep),
                true
            ));
        /// <summary>
        /// Downloads into csvFolder under csvFile. Compared with the DownloadFileContext used in
        /// ProjectDownload, the project ID and subfolder slots are null and the size slot is 0.
        /// </summary>
        public Task<PortalResult> OrgExportArticles(Guid orgID, LTSFolder csvFolder, string csvFile, char fieldSep, char decimalSep)
            => FastDownload(false, "api/Org/ExportArticlesExt", new DownloadFileContextWithPayload<(Guid orgID, char fieldSep, char decimalSep)>
            (
                Guid.NewGuid(),
                null,
                csvFolder,
                csvFile,
                null,
                0,
                csvFile,
                (orgID, fieldSep, decimalSep),
                null
            ));

        /// <summary>
        /// Returns the cached translations unless forceUpdate is set. Only a successful fetch
        /// replaces the cache, so a failed forced fetch leaves the previous cached value for later
        /// calls.
        /// </summary>
        public async Task<PortalResult<Translations>> OrgTranslations(bool forceUpdate = false)
        {
            if (!forceUpdate)
            {
                if (_orgTranslationCache != null)
                {
                    return _orgTranslationCache;
                }
            }

            // This fetch runs when there is no cache yet or when forceUpdate is true.
            var ret = await FastCall<Translations>("api/Org/TranslationGet", PortalRequests.Get());
            if (ret.ServerResult == EResult.Success)
            {
                _orgTranslationCache = ret;
            }

            return ret;
        }
        /// <summary>
        /// Uploads a translation CSV with only a field separator. On success, and if refreshCache
        /// is set, it reloads the cache with forceUpdate.
        /// </summary>
        public async Task<PortalResult> OrgTranslationImport(Guid orgID, LTSFile csvFile, char fieldSep, bool refreshCache = true)
        {
            var ret = await FastUpload("api/Org/TranslationImportExt", new UploadFileContextWithPayload<(Guid orgID, char fieldSep)>
            (
                Guid.NewGuid(),
                null,
                csvFile,
                null,
                csvFile.Name,
                (orgID, fieldSep),
                true
            ));

            // The reload result is discarded. The method always returns the upload's result, even
            // when the reload fails.
            if (refreshCache)
            {
                if (ret.ServerResult == EResult.Success)
                {
                    await OrgTranslations(true);
                }
            }

            return ret;
        }
        /// <summary>
        /// Mirrors OrgExportArticles but sends only the field separator in the payload.
        /// </summary>
        public Task<PortalResult> OrgTranslationExport(Guid orgID, LTSFolder csvFolder, string csvFile, char fieldSep)
            => FastDownload(false, "api/Org/TranslationExportExt", new DownloadFileContextWithPayload<(Guid orgID, char fieldSep)>
            (
                Guid.NewGuid(),
                null,
                csvFolder,
                csvFile,
                null,
                0,
                csvFile,
                (orgID, fieldSep),
                null
            ));

        /// <summary>
        /// Lists storage projects for the user, using the sinceUTC-plus-true pattern.
        /// </summary>
        public Task<PortalResult<List<StorageProject>>> UserStorageProjects(DateTime? sinceUTC = null)
            => FastCall<List<StorageProject>>("api/Project/UserStorageProjects", PortalRequests.Get(sinceUTC, true));
        /// <summary>
        /// Sends the start and end dates as given, with no sinceUTC value.
        /// </summary>
        public Task<PortalResult<List<ProjectStatistic>>> ProjectStatistics(DateTime startDate, DateTime endDate)
            => FastCall<List<ProjectStatistic>>("api/Project/Statistic", PortalRequests.Get(startDate, endDate));

        public Task<PortalResult<ProjectExists>> ProjectExists(Guid projectID)
            => FastCall<ProjectExists>("api/Project/Exists", PortalRequests.Get(projectID));
        /// <summary>
        /// Sends only the project file's ID and name values. The route carries a fixed dummy=1
        /// query string.
        /// </summary>
        public Task<PortalResult> ProjectSet(Core.ProjectFile projectFile)
            => FastCall("api/Project/Set?dummy=1", PortalRequests.Get(projectFile.Id.Value, projectFile.Name.Value));
        /// <summary>
        /// Loads the project's metadata first. If that succeeds and a folder is given, it also
        /// downloads the files through ProjectDownload.
        /// </summary>
        public async Task<PortalResult<Project>> ProjectGet(Guid projectID, LTSFolder? folder = null, List<ProjectFile>? files = null)
        {
            PortalResult<Project> ret = await FastCall<Project>("api/Project/Get", PortalRequests.Get(projectID));
            if (ret.ServerResult == EResult.Success)
            {
                if (folder != null)
                {
                    // Uses Guid.Empty as the second half of the ProjectFileID. A null files list
                    // is passed on to PrepareDownload unchanged.
                    var fileReq = await ProjectDownload(new(projectID, Guid.Empty), folder, files, false);
                    // The download's result and message overwrite the metadata call's. A failed
                    // download reports failure even though Data still holds the project.
                    ret.ServerResult = fileReq.ServerResult;
                    ret.Message = fileReq.Message;
                }
            }
            return ret;
        }
        /// <summary>
        /// Shares the project together with the given file list in one call.
        /// </summary>
        public Task<PortalResult> ProjectShare(Guid projectID, List<ProjectFile> files)
            => FastCall("api/Project/Share?dummy=1", PortalRequests.Get(projectID, files));
        public Task<PortalResult> ProjectUnShare(Guid projectID)
                => FastCall("api/Project/UnShare", PortalRequests.Get(projectID));
        public Task<PortalResult<List<ProjectSharing>>> ProjectGetSharingPartners(Guid projectID)
            => FastCall<List<ProjectSharing>>("api/Project/GetSharingPartners", PortalRequests.Get(projectID));

        /// <summary>
        /// Both sinceUTC and differential are nullable and are sent as given.
        /// </summary>
        public Task<PortalResult<List<Project>>> Projects(DateTime? sinceUTC, bool? differential)
            => FastCall<List<Project>>("api/Project/List", PortalRequests.Get(sinceUTC, differential));
        /// <summary>
        /// Checkout sends the file list, while Checkin sends only the project ID.
        /// </summary>
        public Task<PortalResult> ProjectCheckout(Guid projectID, List<ProjectFile> files)
            => FastCall("api/Project/Checkout", PortalRequests.Get(projectID, files));
        public Task<PortalResult> ProjectCheckin(Guid projectID)
            => FastCall("api/Project/Checkin", PortalRequests.Get(projectID));
        /// <summary>
        /// Asks the server which files it wants, using the server part of projectID and an optional
        /// contactID. It then uploads those files from the local folder in one batch.
        /// </summary>
        public async Task<PortalResult<List<ProjectFile>>> ProjectUpload(ProjectFileID projectID, LTSFolder folder, List<ProjectFile> files, bool sync = false, bool suppressNotification = false, Guid? contactID = null)
        {
            var ret = await FastCall<List<ProjectFile>>("api/Project/PrepareUpload", PortalRequests.Get(projectID.Server, files, contactID));
            if (ret.ServerResult == EResult.Success)
            {
                // An empty list from PrepareUpload returns the successful result without any
                // upload.
                if (ret.Data.Any())
                {
                    var uploads = new List<UploadFileContext>();

                    // High-priority files sort first (key 0), and OrderBy keeps the original order
                    // within each group. For example, [A normal, B high, C normal] becomes B, A,
                    // C.
                    foreach (var file in ret.Data.OrderBy(f => f.HighPriority.Value ? 0 : 1))
                    {
                        if (file != null)
                        {
                            var fName = file.FileName.Value;
                            var fFolder = file.Folder.Value;

                            try
                            {
                                var fileFolder = folder;
                                // Files with a Folder value are looked up in a subfolder obtained
                                // through GetMixedFolderAsync. Otherwise they are looked up in the
                                // root folder.
                                if (fFolder != null)
                                {
                                    fileFolder = await folder.GetMixedFolderAsync(fFolder);
                                }
                                uploads.Add(new(file.ID.Value, projectID, await fileFolder.GetFileAsync(fName), fFolder, fName, file.HighPriority.Value, null));
                            }
                            catch (Exception ex)
                            {
                                RunningLog.Instance.LogException(ex);
                                // One missing local file marks the result ClientError but does not
                                // stop the loop. The remaining files are still queued and
                                // uploaded.
                                ret.ServerResult = EResult.ClientError;
                            }
                        }
                    }
                    // All collected contexts go to FastUploads in one call, along with the sync
                    // and notification flags.
                    var fileRet = await FastUploads("api/Project/Upload", uploads, sync, suppressNotification);
                    // Merges the preparation result with the upload result through Worst, so a
                    // ClientError set above is not simply replaced by the upload's result.
                    ret.ServerResult = Worst(ret.ServerResult, fileRet.ServerResult);
                }
            }

            return ret;
        }
        /// <summary>
        /// Asks PrepareDownload for the file list, then downloads the files one by one inside
        /// Core.ProjectFile.PerformIOAsync. Each file that fails records its name in Message and
        /// sets ServerResult to InvalidName.
        /// </summary>
        public async Task<PortalResult<List<ProjectFile>>> ProjectDownload(ProjectFileID projectID, LTSFolder folder, List<ProjectFile>? files = null, bool sync = false)
        {
            var ret = await FastCall<List<ProjectFile>>("api/Project/PrepareDownload", PortalRequests.Get(projectID.Server, files));
            if (ret.ServerResult == EResult.Success)
            {
                if (ret.Data.Any())
                {
                    await Core.ProjectFile.PerformIOAsync(async performIO =>
                    {
                        // A zero-based counter is passed with the total count to DataDownload. It
                        // goes up on every attempt, whether or not the attempt succeeds.
                        var count = 0;

                        foreach (var file in ret.Data)
                        {
                            // Read before the try block, so the name is available to the failure
                            // handling after it.
                            var fName = file?.FileName.Value;
                            try
                            {
                                // Check if file is actually available on the server
                                if ((await DataDownload<PortalResult>(true, "api/Project/Download", new DownloadFileContext(file.ID.Value, projectID, folder, fName, file.Folder.Value, file.FileSize.Value, fName, null), sync, count++, ret.Data.Count())).Item1)
                                    continue;
                            }
                            catch
                            { }

                            // Reached when Item1 is false or when the download threw, because the
                            // empty catch swallows the exception. Later failures overwrite
                            // Message: with three files where the second and third fail, Message
                            // ends up as the third's name.
                            ret.Message = fName;
                            ret.ServerResult = EResult.InvalidName;
                        }
                    });
                }
            }

            return ret;
        }
        /// <summary>
        /// The public delete overloads pick either the file name or the file ID. The private
        /// overload sends both, with one of them null.
        /// </summary>
        public Task<PortalResult> ProjectDeleteFile(Guid projectID, string filename)
            => ProjectDeleteFile(projectID, null, filename);
        public Task<PortalResult> ProjectDeleteFile(Guid projectID, Guid fileID)
            => ProjectDeleteFile(projectID, fileID, null);
        private Task<PortalResult> ProjectDeleteFile(Guid projectID, Guid? fileID, string? filename)
            => FastCall("api/Project/DeleteFile", PortalRequests.Get(projectID, fileID, filename));

        /// <summary>
        /// projectID is nullable and is sent first, followed by the sinceUTC-plus-true pair.
        /// </summary>
        public Task<PortalResult<List<Order>>> ProjectOrdersOverview(Guid? projectID, DateTime? sinceUTC = null)
            => FastCall<List<Order>>("api/Project/OrderOverview", PortalRequests.Get(projectID, sinceUTC, true));
        public Task<PortalResult<List<Order>>> ProjectOrdersOverviewTimeframe(Guid? projectID, DateTime startUTC, DateTime endUTC, DateTime? sinceUTC = null)
            => FastCall<List<Order>>("api/Project/OrderOverviewTimeframe", PortalRequests.Get(projectID, sinceUTC, true, startUTC, endUTC));
        public Task<PortalResult<List<Order>>> ProjectOrders(Guid? projectID, DateTime? sinceUTC = null)
            => FastCall<List<Order>>("api/Project/OrderList", PortalRequests.Get(projectID, sinceUTC, true));
        /// <summary>
        /// Both article lists are selected by price list ID, not by project.
        /// </summary>
        public Task<PortalResult<List<OrderArticle>>> ProjectOrderAddons(Guid priceListID)
            => FastCall<List<OrderArticle>>("api/Project/OrderAddonListByPricelistID", PortalRequests.Get(priceListID));
        public Task<PortalResult<List<OrderArticle>>> ProjectOrderArticles(Guid priceListID)
          => FastCall<List<OrderArticle>>("api/Project/OrderArticlesListByPricelistID", PortalRequests.Get(priceListID));
        public Task<PortalResult> ProjectOrderExists(Guid orderID)
            => FastCall("api/Project/OrderExists", PortalRequests.Get(orderID));
        /// <summary>
        /// The cast gives the null a Guid? type, so this request carries two values like the
        /// (projectID, contactID) overload on the same route.
        /// </summary>
        public Task<PortalResult<Order>> ProjectOrder(Guid orderID)
            => FastCall<Order>("api/Project/OrderGet", PortalRequests.Get(orderID, (Guid?)null));
        public Task<PortalResult<Order>> ProjectOrder(Guid projectID, Guid contactID)
            => FastCall<Order>("api/Project/OrderGet", PortalRequests.Get(projectID, contactID));
        /// <summary>
        /// The request puts projectName after notes, not in parameter order. Keep that positional
        /// order when editing, because PortalRequests.Get receives values by position.
        /// </summary>
        public Task<PortalResult<Order>> ProjectOrderAdd(Guid? projectID, string? projectName, Guid contactID, Guid? userProfileID, string? filePrefix, string? jobNumber, string? notes, EProjectOrderType orderType, bool hasNoModelInfo, bool isWebManager)
            => FastCall<Order>("api/Project/OrderAdd", PortalRequests.Get(projectID, contactID, userProfileID, filePrefix, jobNumber, notes, projectName, orderType, hasNoModelInfo, isWebManager));
    }
}
