/*
 * Wraps Windows.Services.Store around one static StoreContext. The calls are meant to run in
 * order: InitializeUserInfoAsync picks a user, InitStoreServices creates the context for that
 * user, and InitOwernWindow gives store dialogs an owner window. CheckUserSubscribesStatus and
 * GetAppSubscribes read that shared context. The first returns null on any exception, while the
 * second lets exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Services.Store;
using Windows.System;

namespace ScreenRecorderPlus.EasyPay.Classes.Microsoft
{
    public class StoreHelper
    {
        public static StoreContext storeContext { get; set; }

        public static async Task<User> InitializeUserInfoAsync()
        {
            User user = null;
            IReadOnlyList<User> userList = await User.FindAllAsync();
            User[] allUsers = userList.ToArray();
            foreach (User allUser in allUsers)
            {
                // Returns the first user whose status is not Unauthenticated, or null when every
                // user is unauthenticated or none exist.
                if (
                    allUser.AuthenticationStatus == UserAuthenticationStatus.Unauthenticated
                  )
                    continue;

                user = allUser;
                break;
            }
            return user;
        }

        public static void InitOwernWindow(IntPtr intPtr) { 
            // The cast queries the context's COM object for IInitializeWithWindow. This needs
            // InitStoreServices to have run first.
            var initialize = (IInitializeWithWindow)(object)storeContext;
            initialize.Initialize(intPtr);
        
        }
        
        public static StoreContext InitStoreServices(User user)
        {
            storeContext = StoreContext.GetForUser(user);

            return storeContext;
        }

        public static async Task<StoreLicense> CheckUserSubscribesStatus()
        {
            try
            {
                // Keeps the add-on licences that have a value and sorts them by expiration, latest
                // first. Only that newest licence is examined below.
                var v_licenses = (await StoreHelper.storeContext.GetAppLicenseAsync()).AddOnLicenses.Where(v => v.Value != null).OrderByDescending(x => x.Value.ExpirationDate.DateTime).ToList();
                if (v_licenses.Count() <= 0)
                {
                    return null;
                }

                // The expiration is compared with midnight today, so a licence ending later today
                // still counts as active.
                if (v_licenses.First().Value.IsActive && v_licenses.First().Value.ExpirationDate.DateTime >= DateTime.Today)
                {
                    return v_licenses.First().Value;
                }

                return null;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static async Task<Dictionary<string, StoreProduct>> GetAppSubscribes()
        {
            string[] kinds = { "Durable", "Consumable", "Subscription" };

            Dictionary<string, StoreProduct> result = new Dictionary<string, StoreProduct>();
            var queryResult = await storeContext.GetAssociatedStoreProductsAsync(kinds);

            // Products are ordered by their first SKU's CustomDeveloperData, compared as strings,
            // in descending order.
            foreach (var item in queryResult.Products.OrderByDescending(x=>x.Value.Skus[0].CustomDeveloperData))
                result.Add(item.Key, item.Value);

            return result;
        }

        // COM interface, used to set the owner window of the store dialogs
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            /// <summary>
            /// Receives the native handle of the window that store dialogs attach to.
            /// </summary>
            void Initialize(IntPtr hwnd);
        }

    }
}
