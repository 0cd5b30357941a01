using Allanor.WaveManager.Shared.Enums;
using Blazored.LocalStorage;

namespace Allanor.WaveManager.Client.Services.Tools
{
    /// <summary>
    /// Class to manage the local storage of the app
    /// </summary>
    public class LocalStoreService
    {
        #region Constants
        /// <summary>
        /// These strings are the storage keys; renaming one orphans values already saved in users'
        /// browsers under the old key.
        /// </summary>
        private const string ACCESS_TOKEN = "AccessToken";
        private const string REFRESH_TOKEN = "RefreshToken";
        private const string ACCESS_TOKEN_EXPIRATION = "AccessTokenExpiration";
        private const string CURRENT_USERNAME = "CurrentUserName";
        private const string SESSION_ERROR_MESSAGE = "SessionErrorMessage";
        private const string CURRENT_GROUP_ID = "CurrentGroupId";
        private const string ARE_UNASSOCIATED_PRODUCTS_SHOWN = "AreUnassociatedProductsShown";
        private const string LINE_MODE = "LineMode"; // True for simple line, False for advanced
        private const string LINE_PER_PAGE = "LinePerPage";
        private const string CURRENT_DISPLAY_FILTERS = "DisplayFilters";
        private const string IS_ADD_PRODUCT_WINDOW_DISPLAYED = "IsAddProductWindowDisplayed";
        /// <summary>
        /// Selected product ids are stored as one string joined by this separator, so an id
        /// containing "&amp;" splits into two on read.
        /// </summary>
        private const string SELECTED_PRODUCT_IDS_SEPARATOR = "&";
        private const string FORMATTED_SELECTED_PRODUCT_IDS = "FormattedSelectedProductIds";
        private const string CURRENT_UPDATE_STATE_HASH = "CurrentUpdateStateHash";
        private const string IS_UPDATE_INDICATOR_VISIBLE = "IsUpdateIndicatorVisible";
        #endregion

        private readonly ILocalStorageService _localStorageService;

        /// <summary>
        /// ILocalStorageService is resolved from a scope that is disposed when the constructor
        /// returns; the resolved instance is kept for the service's lifetime.
        /// </summary>
        public LocalStoreService(IServiceProvider serviceProvider)
        {
            using var scope = serviceProvider.CreateScope();
            _localStorageService = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
        }

        /// <summary>
        /// Retrieve the current access token from local storage.
        /// </summary>
        public async Task<string> GetAccessTokenAsync() => await _localStorageService.GetItemAsync<string>(ACCESS_TOKEN);

        /// <summary>
        /// Set the current access token to local storage.
        /// </summary>
        public async Task SetAccessTokenAsync(string value) => await _localStorageService.SetItemAsync(ACCESS_TOKEN, value);

        /// <summary>
        /// Retrieve the current access token expiration from local storage.
        /// </summary>
        public async Task<long> GetAccessTokenExpirationAsync() => await _localStorageService.GetItemAsync<long>(ACCESS_TOKEN_EXPIRATION);

        /// <summary>
        /// Set the current access token expiration to local storage.
        /// </summary>
        public async Task SetAccessTokenExpirationAsync(long value) => await _localStorageService.SetItemAsync(ACCESS_TOKEN_EXPIRATION, value);

        /// <summary>
        /// Retrieve the current refresh token from local storage.
        /// </summary>
        public async Task<string> GetRefreshTokenAsync() => await _localStorageService.GetItemAsync<string>(REFRESH_TOKEN);

        /// <summary>
        /// Set the current refresh token to local storage.
        /// </summary>
        public async Task SetRefreshTokenAsync(string value) => await _localStorageService.SetItemAsync(REFRESH_TOKEN, value);

        /// <summary>
        /// Set the error message of the current session to local storage.
        /// </summary>
        public async Task SetSessionErrorMessageAsync(string value) => await _localStorageService.SetItemAsync(SESSION_ERROR_MESSAGE, value);

        /// <summary>
        /// Retrieve the current user name from local storage.
        /// </summary>
        public async Task<string?> GetCurrentUserNameAsync()
        {
            // The key check keeps null for a user name that was never stored, which is distinct
            // from any stored value.
            if (await _localStorageService.ContainKeyAsync(CURRENT_USERNAME))
                return await _localStorageService.GetItemAsync<string>(CURRENT_USERNAME);

            return null;
        }

        /// <summary>
        /// Set the current user name to local storage.
        /// </summary>
        public async Task SetCurrentUserNameAsync(string? username)
        {
            // A null or empty name removes the key, so GetCurrentUserNameAsync then returns null
            // rather than an empty string.
            if (string.IsNullOrEmpty(username))
                await _localStorageService.RemoveItemAsync(CURRENT_USERNAME);
            else
                await _localStorageService.SetItemAsync(CURRENT_USERNAME, username);
        }

        #region CurrentGroupId

        /// <summary>
        /// Retrieve the current group id from local storage.
        /// </summary>
        public async Task<int?> GetCurrentGroupIdAsync()
        {
            if (await _localStorageService.ContainKeyAsync(CURRENT_GROUP_ID))
                return await _localStorageService.GetItemAsync<int?>(CURRENT_GROUP_ID);

            return null;
        }

        /// <summary>
        /// Set the current group id to local storage.
        /// </summary>
        public async Task SetCurrentGroupIdAsync(int? value)
        {
            // Null removes the key instead of storing a null value, keeping "no group selected" as
            // an absent key.
            if (value is null)
                await _localStorageService.RemoveItemAsync(CURRENT_GROUP_ID);
            else
                await _localStorageService.SetItemAsync(CURRENT_GROUP_ID, value);
        }
        #endregion

        #region ShowUnassociatedProductActivated
        /// <summary>
        /// Retrieve the activity of the unassociated product display activity in local storage.
        /// </summary>
        public async Task<bool> IsShowUnassociatedProductActivatedAsync()
        {
            if (await _localStorageService.ContainKeyAsync(ARE_UNASSOCIATED_PRODUCTS_SHOWN))
            {
                bool showUnassociatedProduct = await _localStorageService.GetItemAsync<bool>(ARE_UNASSOCIATED_PRODUCTS_SHOWN);
                // An absent key reads as false, so unassociated products are hidden by default.
                return showUnassociatedProduct == true;
            }
            return false;
        }

        /// <summary>
        /// Set the current activity of the unassociated product display activity in local storage.
        /// </summary>
        public async Task SetShowUnassociatedProductActivityAsync(bool val) => await _localStorageService.SetItemAsync(ARE_UNASSOCIATED_PRODUCTS_SHOWN, val);
        #endregion

        /// <summary>
        /// Set the current line number limit to local storage.
        /// </summary>
        public async Task SetLinePerPageAsync(int lineNumber)
        {
            await _localStorageService.SetItemAsync(LINE_PER_PAGE, lineNumber);
        }

        /// <summary>
        /// Retrieve the current line number limit  from local storage.
        /// </summary>
        public async Task<int?> GetLinePerPageAsync()
        {
            if (await _localStorageService.ContainKeyAsync(LINE_PER_PAGE))
                return await _localStorageService.GetItemAsync<int?>(LINE_PER_PAGE);

            // Default page size of 10 lines when nothing has been stored yet.
            return 10;
        }

        /// <summary>
        /// Retrieve the current line mode : True for simple line, False for advanced.
        /// </summary>
        public async Task<bool> GetLineModeAsync()
        {
            if (await _localStorageService.ContainKeyAsync(LINE_MODE))
            {
                return await _localStorageService.GetItemAsync<bool>(LINE_MODE);
            }
            // An absent key gives true, so simple line mode is the default.
            return true;
        }

        /// <summary>
        /// Set the current line mode in local storage : True for simple line, False for advanced.
        /// </summary>
        public async Task SetLineModeAsync(bool val) => await _localStorageService.SetItemAsync(LINE_MODE, val);

        #region DisplayFilters

        /// <summary>
        /// Add an display filter value informations in local storage
        /// </summary>
        /// <param name="filterTagId">The filter id</param>
        /// <param name="filterValue">The filter value</param>
        public async Task AddDisplayFilterAsync(string filterTagId, string filterValue)
        {
            // Starts empty when nothing is stored, so the first filter added creates the
            // dictionary.
            Dictionary<string, string> currentFilters = [];
            if (await _localStorageService.ContainKeyAsync(CURRENT_DISPLAY_FILTERS))
                currentFilters = await _localStorageService.GetItemAsync<Dictionary<string, string>>(CURRENT_DISPLAY_FILTERS);

            // The indexer assignment replaces an existing value for the same filter id instead of
            // adding a duplicate.
            currentFilters[filterTagId] = filterValue;

            // The whole dictionary is written back on every add; two overlapping calls can each
            // read the old set, and the last write wins.
            await _localStorageService.SetItemAsync(CURRENT_DISPLAY_FILTERS, currentFilters);
        }
        /// <summary>
        /// Get the current display filters from local storage
        /// </summary>
        /// <returns>The dictionnary with filter id and filter value</returns>
        public async Task<Dictionary<string, string>?> GetDisplayFiltersAsync()
        {
            if (await _localStorageService.ContainKeyAsync(CURRENT_DISPLAY_FILTERS))
                return await _localStorageService.GetItemAsync<Dictionary<string, string>>(CURRENT_DISPLAY_FILTERS);

            return null;
        }

        /// <summary>
        /// Remove the current display filters in local storage
        /// </summary>
        public async Task RemoveDisplayFiltersAsync()
        {
            if (await _localStorageService.ContainKeyAsync(CURRENT_DISPLAY_FILTERS))
                await _localStorageService.RemoveItemAsync(CURRENT_DISPLAY_FILTERS);
        }

        #endregion

        /// <summary>
        /// Check if the current page after reload is the add product window.
        /// </summary>
        public async Task<bool> IsAddProductWindowDisplayedAsync()
        {
            if (await _localStorageService.ContainKeyAsync(IS_ADD_PRODUCT_WINDOW_DISPLAYED))
                return await _localStorageService.GetItemAsync<bool>(IS_ADD_PRODUCT_WINDOW_DISPLAYED);

            // An absent key means the add product window was not open before reload.
            return false;
        }

        /// <summary>
        /// Set the current page after reload as the add product window.
        /// </summary>
        public async Task SetIsAddProductWindowDisplayedAsync(bool val) => await _localStorageService.SetItemAsync(IS_ADD_PRODUCT_WINDOW_DISPLAYED, val);

        /// <summary>
        /// Retrieve the UpdateStateHash from local storage.
        /// </summary>
        public async Task<string> GetUpdateStateHashAsync()
        {
            // Any storage or deserialization failure is swallowed and treated like a missing hash,
            // returning an empty string.
            try
            {
                if (await _localStorageService.ContainKeyAsync(CURRENT_UPDATE_STATE_HASH))
                    return await _localStorageService.GetItemAsync<string>(CURRENT_UPDATE_STATE_HASH);
                else
                    return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Set the UpdateStateHash to local storage.
        /// </summary>
        public async Task SetUpdateStateHashAsync(string updateStateHash) => await _localStorageService.SetItemAsync(CURRENT_UPDATE_STATE_HASH, updateStateHash);

        /// <summary>
        /// Check if the update indicator is displayed.
        /// </summary>
        public async Task<bool> IsUpdateIndicatorShownAsync()
        {
            // Failures while reading are swallowed and the indicator is treated as hidden.
            try
            {
                if (await _localStorageService.ContainKeyAsync(IS_UPDATE_INDICATOR_VISIBLE))
                    return await _localStorageService.GetItemAsync<bool>(IS_UPDATE_INDICATOR_VISIBLE);
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set the visibility of the update indicator in local storage
        /// </summary>
        public async Task SetUpdateIndicatorVisibilityAsync(bool isVisible) => await _localStorageService.SetItemAsync(IS_UPDATE_INDICATOR_VISIBLE, isVisible);

        #region FormattedProductIdsSelected
        /// <summary>
        /// Retrieve the FormattedSelectedProductIds from local storage.
        /// </summary>
        public async Task<string[]> GetFormattedSelectedProductIdsAsync()
        {
            // No key check here, unlike the other getters; a value never stored reads as no ids.
            string? formattedSelectedProductIds = await _localStorageService.GetItemAsync<string>(FORMATTED_SELECTED_PRODUCT_IDS);
            return formattedSelectedProductIds?.Split(SELECTED_PRODUCT_IDS_SEPARATOR) ?? Array.Empty<string>();
        }

        /// <summary>
        /// Set the FormattedSelectedProductIds to local storage.
        /// </summary>
        /// <param name="selectedProductIds">Array of selected product ids</param>
        public async Task SetFormattedSelectedProductIdsAsync(string[] selectedProductIds)
        {
            // An empty array is stored as an empty string, which reads back as a single empty id.
            await _localStorageService.SetItemAsync(FORMATTED_SELECTED_PRODUCT_IDS, string.Join(SELECTED_PRODUCT_IDS_SEPARATOR, selectedProductIds));
        }
        #endregion

        /// <summary>
        /// Clear the entire local storage
        /// </summary>
        public async Task ClearAsync() => await _localStorageService.ClearAsync();

        /// <summary>
        /// Clear of some values in local storage : CURRENT_GROUP_ID, ARE_UNASSOCIATED_PRODUCTS_SHOWN, CURRENT_UPDATE_STATE_HASH ...
        /// </summary>
        public async Task ClearCurrentAsync()
        {
            // Removes the per-session view state only; tokens, user name, line mode, page size and
            // selected product ids are kept.
            if (await _localStorageService.ContainKeyAsync(ARE_UNASSOCIATED_PRODUCTS_SHOWN))
                await _localStorageService.RemoveItemAsync(ARE_UNASSOCIATED_PRODUCTS_SHOWN);

            if (await _localStorageService.ContainKeyAsync(CURRENT_GROUP_ID))
                await _localStorageService.RemoveItemAsync(CURRENT_GROUP_ID);

            if (await _localStorageService.ContainKeyAsync(CURRENT_UPDATE_STATE_HASH))
                await _localStorageService.RemoveItemAsync(CURRENT_UPDATE_STATE_HASH);

            if (await _localStorageService.ContainKeyAsync(IS_UPDATE_INDICATOR_VISIBLE))
                await _localStorageService.RemoveItemAsync(IS_UPDATE_INDICATOR_VISIBLE);

            if (await _localStorageService.ContainKeyAsync(CURRENT_DISPLAY_FILTERS))
                await _localStorageService.RemoveItemAsync(CURRENT_DISPLAY_FILTERS);

            if (await _localStorageService.ContainKeyAsync(IS_ADD_PRODUCT_WINDOW_DISPLAYED))
                await _localStorageService.RemoveItemAsync(IS_ADD_PRODUCT_WINDOW_DISPLAYED);
        }
    }
}
