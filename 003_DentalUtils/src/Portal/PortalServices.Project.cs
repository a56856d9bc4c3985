/*
 * Wraps the portal's project order endpoints, each method packing its arguments into a request
 * through PortalRequests.Get and posting it with FastCall to a fixed "api/Project/..." path. File
 * uploads take a separate route: files are resolved from a local folder and then handed as a batch
 * to FastUploads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Portal
{
	public partial class PortalServices
	{
		public Task<PortalResult<Order>> ProjectOrderAddWeb(Guid projectID, Guid contactID, string comment, Guid? shippingAddressID = null, EProjectOrderType orderType = EProjectOrderType.Production, bool isWebManager = true)
		{
			return FastCall<Order>("api/Project/OrderAddWeb", PortalRequests.Get(projectID, contactID, comment, shippingAddressID, orderType, isWebManager));
		}

		public Task<PortalResult<Order>> ProjectOrderConfirm(Guid orderID)
		{
			return FastCall<Order>("api/Project/OrderConfirm", PortalRequests.Get(orderID));
		}

		public Task<PortalResult<Order>> ProjectOrderSet(Guid orderID, Guid billingAddressID, Guid deliveryAddessID, List<Tuple<OrderCadFile, List<OrderArticle>>> articleList, EDeliveryMethod deliveryMethod, decimal deliveryCosts, decimal deliveryVat, Guid? carrierID, List<string> additionalFiles, bool provideHardcopyPrintouts, bool isPartialDelivery, bool isWebManager = false)
		{
			// The request carries the arguments in a different order from the parameter list, with
			// carrierID last, and that order is what the endpoint receives.
			return FastCall<Order>("api/Project/OrderSetExV2", PortalRequests.Get(orderID, billingAddressID, deliveryAddessID, articleList, deliveryMethod, deliveryCosts, deliveryVat, additionalFiles, provideHardcopyPrintouts, isPartialDelivery, isWebManager, carrierID));
		}

		public Task<PortalResult> ProjectOrderDelete(Guid orderID)
		{
			return FastCall("api/Project/OrderDelete", PortalRequests.Get(orderID));
		}

		/// <summary>
		/// If projectID is null, the orderID fills both parts of each file's ProjectFileID.
		/// </summary>
		public async Task<PortalResult> ProjectOrderUpload(Guid? projectID, Guid orderID, IList<Tuple<Guid, string>> files, LTSFolder folder, bool sync = false, bool suppressNotification = false)
		{
			var uploads = new List<UploadFileContext>();
			// Files are fetched from the folder one at a time and kept in the given order. Every
			// upload is built with no subfolder and normal priority (highPriority false).
			foreach (var (fileID, fileName) in files)
				uploads.Add(new UploadFileContext(fileID, new ProjectFileID(projectID ?? orderID, orderID), await folder.GetFileAsync(fileName), null, fileName, false));
			return await FastUploads("api/Project/OrderUpload", uploads, sync, suppressNotification);
		}

		public Task<PortalResult<List<OrderNote>>> OrderNotesMarkAsRead(Guid orderID, List<Guid> unreadNotes, bool isCustomer)
		{
			return FastCall<List<OrderNote>>("api/Project/OrderNotesMarkAsRead", PortalRequests.Get(orderID, unreadNotes, isCustomer));
		}

		public Task<PortalResult<List<OrderNote>>> OrderNotesList(Guid orderID, bool isCustomer, DateTime? sinceUTC = null)
		{
			return FastCall<List<OrderNote>>("api/Project/OrderNotesList", PortalRequests.Get(orderID, isCustomer, sinceUTC));
		}
	}
}
