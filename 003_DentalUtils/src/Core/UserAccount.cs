/*
 * Holds the app-wide login state. A stored, encrypted token is loaded into UserTokenCache, and
 * setting that token runs a portal login whose result is placed in UserCache. Setting UserCache
 * copies the result into UserDataProperty, from which every user flag below is computed, and then
 * refreshes data services, caches or deletes the profile file, and raises the login events. After
 * each token set, the token is saved again under TokenName, or cleared when it was rejected.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.Controls;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.Utils.Portal;
using Dental.Utils.SuiteAPI;
using Newtonsoft.Json;

namespace Dental.Utils.Core;

[Singleton, PrivateData]
public class UserAccount
{
    #region Singleton
    /// <summary>
    /// Instance always returns the one object stored in this nested class's static field.
    /// </summary>
    private class Nested
    {
        internal static readonly UserAccount SingletonInstance = new();
    }

    public static UserAccount Instance => Nested.SingletonInstance;

    /// <summary>
    /// The token callbacks refer to UserCache, which is only assigned further down, so they must
    /// not run before this constructor finishes.
    /// </summary>
    public UserAccount()
    {
        OnLoginAction();
        #region User Property
        // An empty User stands in when there is no result, a non-success result or null Data, so
        // this computation never yields null.
        User = new Property<User>(
            AutoCompute.Get(
                UserDataProperty,
                u => u == null || u.ServerResult != EResult.Success ? new User() : (u.Data ?? new User())
            )
        );

        // True only for a Success result that also carries user data.
        IsLoggedIn = new Property<bool>(AutoCompute.Get(UserDataProperty, u => u is { ServerResult: EResult.Success, Data: not null }));
            
        // Null unless the result is Success; a Success result with null Data also gives null.
        UserID = new Property<Guid?>(AutoCompute.Get(UserDataProperty, u => u is { ServerResult: EResult.Success }? u.Data?.ID.Value : null));

        // IsLightUser and IsPremiumUser are opposites for any non-null User: HasShare360 true
        // gives premium, and false gives light.
        IsLightUser = new Property<bool>(MultiChain.Get<bool,User,bool>(()=>User, ()=>User.Value?.HasShare360, (a, b) => a == null || !b));
            
        IsPremiumUser = new Property<bool>(MultiChain.Get<bool,User,bool>(()=>User, ()=>User.Value?.HasShare360, (a, b) => a != null && b));
        // A null CanOrder counts as allowed, so ordering is permitted unless the user data says
        // false.
        CanOrderAsUser = new Property<bool>(MultiChain.Get<bool,User,bool?>(()=>User, ()=>User.Value?.CanOrder, (u, co) => co ?? true));
        HasOrgAddress = new Property<bool>(MultiChain.Get<bool,User,bool>(()=>User, ()=>User.Value?.HasOrgAddress, (a, b) => a != null && b));
        // Not computed from the user data; it only changes when set from elsewhere.
        IsGuest = new Property<bool>();
        #endregion
        #region UserToken
        // Loader: an empty or whitespace stored token, or JSON that fails to parse, falls back to
        // the portal's default token, and a parse error is logged.
        UserTokenCache = new AsyncCachedProperty<UserToken>(async () =>
        {
            var tokenStr = await DataStorage.DecryptAppData(TokenName);
            if (string.IsNullOrWhiteSpace(tokenStr))
                return PortalServices.Instance.GetDefaultUserToken();
                
            try
            {
                return JsonConvert.DeserializeObject<UserToken>(tokenStr);
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                return PortalServices.Instance.GetDefaultUserToken();
            }
        }, async (init, token) =>
        {
            // The token is stored for server calls and the HTTP client rebuilt before the login
            // call, so that call uses the new token; data services are cleaned only when init is
            // false.
            UserToken4Server = token;
            APIService.Instance.ResetHttpClient();
            if (!init)
                await AllDataServices.Instance.CleanAsync();
        
            // A token with no login name counts as logged out: null is stored, and UserCache's
            // transform turns it into an empty result.
            if (string.IsNullOrWhiteSpace(token?.UserLogin.Value))
            {
                await UserCache.SetAsync(null);
            }
            else
            {
                try
                {
                    var user = await PortalServices.Instance.LoginCallAsync(token);
                    RunningLog.Instance.WriteLine("Server response received");
                    // For any non-success result, the server's message is replaced by the portal's
                    // text for that result in the "Login" context.
                    if (user.ServerResult != EResult.Success)
                        user.Message = PortalServices.Instance.GetServerMessages(user.ServerResult, "Login");
                    // These results mean the saved token itself is rejected, so it is dropped
                    // from memory and the HTTP client is rebuilt before the cache is set.
                    var invalidTokenEnum = user.ServerResult is EResult.InvalidLogin or EResult.AlreadyLoggedIn or EResult.UserLocked or EResult.UserNotActivated or EResult.InvalidToken;
                    if (invalidTokenEnum)
                    {
                        UserToken4Server = null;
                        token = null;
                        APIService.Instance.ResetHttpClient();
                    }

                    // On success, the user is stored first, so the OnLogin handlers and the
                    // optional RefreshNews run with the user data already in place.
                    switch (user.ServerResult)
                    {
                        case EResult.Success:
                        {
                            await UserCache.SetAsync(user);
                            RunningLog.Instance.WriteLine("Extra login actions - start");
                            OnLogin.Invoke();
                            await (RefreshNews?.Invoke() ?? Task.CompletedTask);
                            RunningLog.Instance.WriteLine("Extra login actions - end");
                            break;
                        }
                        // Rejections keep only the result and message, so IsLoggedIn becomes false
                        // and User falls back to an empty User.
                        case EResult.InvalidLogin:
                        case EResult.AlreadyLoggedIn:
                        case EResult.UserLocked:
                        case EResult.UserNotActivated:
                        case EResult.InvalidToken:
                        {
                            await UserCache.SetAsync(new PortalResult<User>
                            {
                                ServerResult = user.ServerResult,
                                Message = user.Message
                            });
                            break;
                        }
                        // Any other result, such as a server-side error, reuses the profile that
                        // UserCache's after-set step wrote on the last successful login.
                        default:
                        {
                            var res = await DataStorage.ReadCacheFileAsText("UserProfile.json");
                            await UserCache.SetAsync(JsonConvert.DeserializeObject<PortalResult<User>>(res));
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception drops the token the same way a rejection does, and records
                    // ClientError as the result.
                    RunningLog.Instance.LogException(ex);
                    UserToken4Server = null;
                    token = null;
                    APIService.Instance.ResetHttpClient();
                    await UserCache.SetAsync(new PortalResult<User>
                    {
                        ServerResult = EResult.ClientError,
                    });
                }
            }
            // A token set to null by a rejection or an exception clears the stored value, so the
            // next load finds nothing and uses the default token.
            await DataStorage.EncryptAppData(TokenName, token == null ? null : JsonConvert.SerializeObject(token));
            return token;
        });
        #endregion
        
        // This loader is used only if UserCache is read before any token has been set; it loads
        // the token and logs in itself, and it logs that this happened.
        UserCache = new AsyncCachedProperty<PortalResult<User>>(async () =>
        {
            RunningLog.Instance.WriteLine("WEIRD #10: UserCache was initialized directly. That should be avoided");
            var userToken = await UserTokenCache.GetAsync();
            if (string.IsNullOrWhiteSpace(userToken?.UserLogin.Value))
                return null;
            var user = await PortalServices.Instance.LoginCallAsync(userToken);
            var invalidTokenEnum = user.ServerResult is EResult.InvalidLogin or EResult.AlreadyLoggedIn or EResult.UserLocked or EResult.InvalidToken;
            return invalidTokenEnum
                ? new PortalResult<User>(){ServerResult = user.ServerResult, Message = user.Message}
                : user;
        }, (init, user) => Task.FromResult(user ?? new PortalResult<User>()), (init, user) =>
        {
            // The earlier transform turns a null result into an empty PortalResult, so every
            // computed user property is recomputed from a non-null value.
            UserDataProperty.Set(user);
        }, async (init, user) =>
        {
            // Data services are cleaned and license data refreshed before any login event is
            // raised, so handlers run after that refresh.
            RunningLog.Instance.WriteLine("After-init sequence started");
            var converter = new Converters.ResourceConverterBase1();
            RunningLog.Instance.WriteLine("ResourceConverter and Translation check yield {0}", converter.Convert(null, typeof(PortalServices), "TranslationTest", string.Empty));
            await AllDataServices.Instance.CleanAsync();
            RunningLog.Instance.WriteLine("Refreshing the license data");
            await AllDataServices.Instance.RefreshDSsAsync(true, LicenseDataService.Instance);
            // Order-flow data is refreshed only when the app runs in MGR mode.
            if(Resources.AppModeProperty.Value == EAppMode.MGR)
                await AllDataServices.Instance.RefreshDSsAsync(true, OrderFlowDataService.Instance);
            RunningLog.Instance.WriteLine("Continuing with the user token");
            if (user?.ServerResult == EResult.Success)
            {
                // Saves the profile the login fallback reads back, and sets the storage root
                // postfix to the lower-cased e-mail address.
                await DataStorage.WriteCacheTextFile("UserProfile.json", JsonConvert.SerializeObject(user));
                await DataStorage.SetRootFolderPostfixAsync(user.Data.EMail.Value?.ToLower());
                await OnUserChangeAsync.InvokeAsync();
                await OnSuccessfulLoginAsync.InvokeAsync();
            }
            else
            {
                // On failure the cached profile is deleted and the postfix cleared;
                // OnUserChangeAsync is raised in both branches before the outcome event.
                await DataStorage.DeleteCacheFile("UserProfile.json");
                await DataStorage.SetRootFolderPostfixAsync(null);
                await OnUserChangeAsync.InvokeAsync();
                await OnFailedLoginAsync.InvokeAsync();
            }
        });
    }

    private void OnLoginAction()
    {
    }
    #endregion

    public readonly Property<bool> CanOrderAsUser;

    public readonly Property<bool> IsLightUser;
    public readonly Property<bool> IsLoggedIn;
    public readonly Property<bool> IsPremiumUser;
    
    public readonly Property<bool> IsGuest;
    public readonly Property<bool> HasOrgAddress;
    public readonly Property<User> User;
    
    public readonly AsyncCachedProperty<PortalResult<User>> UserCache;
    

    public readonly Property<Guid?> UserID;
    public readonly AsyncCachedProperty<UserToken> UserTokenCache;
    /// <summary>
    /// The token sent with server requests; set to null whenever the token is rejected or the login
    /// call throws.
    /// </summary>
    internal UserToken UserToken4Server;
    private const string TokenName = "ActiveUser";

    internal readonly Property<PortalResult<User>> UserDataProperty = new();
    public readonly AsyncEventHandler OnFailedLoginAsync = new();
    public readonly SafeEventHandler OnLogin = new();

    public readonly AsyncEventHandler OnSuccessfulLoginAsync = new();
    public readonly AsyncEventHandler OnUserChangeAsync = new();
    /// <summary>
    /// Clears only the stored token; the in-memory caches and properties stay as they are.
    /// </summary>
    public Task DeleteAsync() => DataStorage.EncryptAppData(TokenName, null);

    public delegate Task RefreshNewsProc();

    /// <summary>
    /// Optional; when null, the refresh step after a successful login is skipped.
    /// </summary>
    public RefreshNewsProc RefreshNews;
}
