/*
 * Wraps the portal's user account, version check and watcher endpoints, mostly as one-line
 * FastCall requests. Login and Logout also change client state: they swap the cached user token in
 * UserAccount, and on success they clear cached folders, reload the root folder and re-navigate.
 * Calls made without a logged-in user, such as password reset and set, build a default token that
 * carries only the login.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Popups;

namespace Dental.Utils.Portal
{
	public partial class PortalServices
	{
		public Task<PortalResult<Address>> UserAddressAdd(Address address)
		{
			return FastCall<Address>("api/User/AddressAdd", PortalRequests.Get(address));
		}

		public Task<PortalResult> UserAddressDelete(Guid addressID)
		{
			return FastCall("api/User/AddressDelete", PortalRequests.Get(addressID));
		}

		public Task<PortalResult> UserExists(string email)
		{
			return FastCall("api/User/Exists", PortalRequests.Get(email));
		}

		public Task<PortalResult> ResendActivationMail(Guid? brandID, string email, string website, string webManagerUrl = "")
		{
			return FastCall("api/User/ResendActivationMail", PortalRequests.Get(brandID, email, website, webManagerUrl));
		}

		/// <summary>
		/// A missing login or password makes the token null, so the token cache is cleared instead
		/// of holding partial credentials.
		/// </summary>
		public async Task<PortalResult<User>> Login(string login, string password, string extLoginToken = "")
		{
			var token = GetDefaultUserToken();

			token.UserLogin.Set(login);
			token.UserPassword.Set(password);
			if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
				token = null;

			var userAccount = UserAccount.Instance;
			var prevToken = userAccount.UserToken4Server;
			// The status is read from the account's user data property right after the new token
			// is stored.
			await userAccount.UserTokenCache.SetAsync(token);
			var status = userAccount.UserDataProperty.Value;
			// The guest flag is cleared whether or not the login succeeds.
			userAccount.IsGuest.Set(false);

			if (status?.Success ?? false)
			{
				await DataStorage.ClearCachedFoldersAsync();
				await DataStorage.GetRootFolderAsync();
				AppInitializer.Instance.SN.ReNavigate();
			}
			else
			{
				// On failure the previous token is put back, so a bad login attempt leaves the
				// current session in place.
				await userAccount.UserTokenCache.SetAsync(prevToken);
			}

			return status;
		}

		internal async Task<PortalResult<User>> LoginCallAsync(UserToken userToken)
		{
			// Passes ModuleKey in the query string and the given token in the request body.
			return await FastCall<User>("api/User/Login?moduleKey=" + ModuleKey, new PortalRequest { UserToken = userToken });
		}

		public async Task<PortalResult> Logout()
		{
			var ret = await FastCall("api/User/Logout", PortalRequests.Get());
			// Local state is reset after the server call whatever its result, so the client always
			// ends up logged out.
			await UserAccount.Instance.UserTokenCache.SetAsync(null);
			await DataStorage.ClearCachedFoldersAsync();
			await DataStorage.GetRootFolderAsync();
			AppInitializer.Instance.SN.ReNavigate();
			return ret;
		}

		public async Task<PortalResult<User>> UserAdd(User data, string mailTemplate)
		{
			return await FastCall<User>("api/User/Add", PortalRequests.Get(data, LoadMailTemplate(mailTemplate)));
		}

		public async Task<PortalResult<string>> Register(User data, string mailTemplate)
		{
			return await FastCall<string>("api/User/Register?dummy=1", PortalRequests.Get(data, LoadMailTemplate(mailTemplate)));
		}

		public Task<PortalResult> UnRegister(string login)
		{
			var token = GetDefaultUserToken();
			token.UserLogin.Set(login);
			// Uses the current session token when there is one, or otherwise a default token
			// carrying only the login.
			return FastCall("api/User/Delete", new PortalRequest { UserToken = UserAccount.Instance.UserToken4Server ?? token });
		}

		public Task<PortalResult> ChangePassword(string oldPassword, string newPassword)
		{
			return FastCall("api/User/ChangePassword", PortalRequests.Get(oldPassword, newPassword));
		}

		public async Task<PortalResult<string>> PasswordReset(string login, string mailTemplate, Guid brandID)
		{
			var token = GetDefaultUserToken();
			token.UserLogin.Set(login);
			// The token carries only the login, since the user is not signed in when requesting a
			// reset.
			return await FastCall<string>("api/User/PasswordResetNew", new PortalRequest<MailTemplate, Guid> { UserToken = token, Data1 = LoadMailTemplate(mailTemplate), Data2 = brandID });
		}

		public Task<PortalResult> PasswordSet(string login, string resetToken, string newPassword)
		{
			var token = GetDefaultUserToken();
			token.UserLogin.Set(login);

			return FastCall("api/User/PasswordSet", new PortalRequest<string, string> { UserToken = token, Data1 = resetToken, Data2 = newPassword });
		}

		public async Task<PortalResult<User>> UpdateProfile(User data)
		{
			var ret = await FastCall<User>("api/User/UpdateProfile", PortalRequests.Get(data));
			// The server result goes into the user cache, and the value returned is the one read
			// back through UserDataProperty.
			await UserAccount.Instance.UserCache.SetAsync(ret);
			return UserAccount.Instance.UserDataProperty.Value;
		}

		public Task<PortalResult<string>> RequestChangeLogin(string newLogin, string password, string oldMailTemplate, string newMailTemplate)
		{
			return FastCall<string>("api/User/RequestChangeLogin", PortalRequests.Get(newLogin));
		}

		public Task<PortalResult> CancelRequestChangeLogin()
		{
			return FastCall("api/User/CancelChangeLogin", UserAccount.Instance.UserToken4Server);
		}

		public Task<PortalResult<List<Group>>> GetBrandGroups()
		{
			return FastCall<List<Group>>("api/User/ListBrandGroups", PortalRequests.Get());
		}

		public Task<PortalResult<bool>> UserApprovedByOrganization()
		{
			return FastCall<bool>("api/User/ApprovedByOrganization", PortalRequests.Get());
		}

		public async Task<EResult> CheckVersion()
		{
			// The lock makes concurrent callers wait, so only one request runs and later callers
			// get the stored result.
			using var _ = await _versionLock.LockAsync();

			// wait until first call is complete
			if( _lastCheckVersion != null )
			{
				return _lastCheckVersion.Value;
			}
			try
			{
				var checkVersionResult = await GetAction<bool>("api/Service/CheckVersion?clientAPIVersion={0}", ClientAPIVersion);
				// Only a completed check is stored. An exception returns NoServer without storing
				// anything, so the next call tries the server again.
				_lastCheckVersion = checkVersionResult ? EResult.Success : EResult.IncorrectVersion;
				return _lastCheckVersion.Value;
			}
			catch (Exception e)
			{
				RunningLog.Instance.WriteLine($"CheckVersion - Error: {e}");
				return EResult.NoServer;
			}
		}

		// ---------------------------------- Portal Watcher -------------------------

		public Task<PortalResult<List<Order>>> WatcherGroupOrders(Guid groupID, DateTime? sinceUTC = null)
		{
			return FastCall<List<Order>>("api/Watcher/OrderList", PortalRequests.Get(groupID, sinceUTC));
		}

		public Task<PortalResult<Order>> WatcherOrderAdd(Guid groupID, Guid projectID, string projectName, string customer, string filePrefix, string description)
		{
			return FastCall<Order>("api/Watcher/OrderAdd", PortalRequests.Get(groupID, projectID, projectName, customer, filePrefix, description));
		}

		public Task<PortalResult<Order>> WatcherGroupOrder(string orderNum)
		{
			// orderNum must not be null. It is upper-cased before lookup, so order numbers match
			// regardless of case.
			return FastCall<Order>("api/Watcher/OrderGet", PortalRequests.Get(orderNum.ToUpper()));
		}

		public Task<PortalResult<Order>> WatcherGroupOrder(Guid orderID)
		{
			return FastCall<Order>("api/Watcher/OrderGet", PortalRequests.Get(orderID));
		}

		public Task<PortalResult> WatcherGroupOrderSet(Order order)
		{
			return FastCall("api/Watcher/OrderSet", PortalRequests.Get(order));
		}

		public Task<PortalResult<List<Contact>>> WatcherGroupContacts(Guid groupID, DateTime? sinceUTC = null)
		{
			return FastCall<List<Contact>>("api/Watcher/ContactList", PortalRequests.Get(groupID, sinceUTC));
		}

		public Task<PortalResult<Contact>> WatcherGroupContact(Guid groupID, Guid? contactID)
		{
			// The cast gives the null a type, so PortalRequests.Get can infer its third argument
			// type.
			return FastCall<Contact>("api/Watcher/ContactGet", PortalRequests.Get(groupID, contactID, (string)null));
		}
	}
}
