/*
 * Holds user display settings and the current page for the UI, and keeps them in browser local
 * storage. InitializeStateAsync loads each stored value, or a default when none is stored, through
 * the same setters the UI calls. Each setter skips a value equal to the current one. Otherwise it
 * saves the value and updates the property, then raises SomethingChanged and OnChange. Navigation
 * events keep CurrentPage in step with the URL until Dispose removes the handler.
 */
using Blazored.LocalStorage;
using ZenroRo.Core.Tools;
using AsyncEvent = ZenroRo.Core.Tools.AsyncEvent;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.UI.Components
{
    public class CEGlobalState : ISimpleRefreshEvent , IDisposable
    {
        private readonly ILocalStorageService _localStorageOptions;
        private readonly ILogger<CEGlobalState> _logger;
        private readonly NavigationManager _navigationManager;
        /// <summary>
        /// Each setting is stored under its own local storage key, so each is read and written
        /// separately.
        /// </summary>
        private const string _showUUIDKey = "showuuid";
        private const string _itemsPerPageKey = "setitemsperpage";
        private const string _concurrentremotetasksKey = "setconcurrentremotetasks";
        private const string _showConsoleLogKey = "showconsolelog";
        private const string _showHelpListKey= "showhelplist";
        private const string _lastPage= "lastpage";    
        public bool ShowUUID { get; private set; }
        public bool ShowConsoleLog { get; private set; }
        public bool ShowHelpList { get; private set; }
        /// <summary>
        /// These initial values match the fallbacks in InitializeStateAsync and ResetAsync. When
        /// nothing is stored, the setter therefore sees no change and neither writes nor notifies.
        /// </summary>
        public int ItemsPerPage { get; private set; } = 150;
        public int ConcurrentRemoteTasks { get; private set; } = 250;
        public string CurrentPage { get; private set; } = string.Empty;
        public string ConcurrentRemoteTasks222 { get; private set; } = string.Empty;
        public event Action? OnChange;
        public event AsyncEvent.AsyncEventHandler SomethingChanged;

        public CEGlobalState(ILocalStorageService localStorageOptions, ILogger<CEGlobalState> logger,
            NavigationManager navigationManager)
        {
            _localStorageOptions = localStorageOptions;
            _logger = logger;
            _navigationManager= navigationManager;
            // This handler is removed in Dispose; without that, the navigation manager would keep
            // calling into this instance.
            _navigationManager.LocationChanged += Navigation_LocationChanged;
        }
        async Task SetCurrentPageFromURLAsync(string url)
        {
            // The check is case-sensitive. A URL containing "Help" leaves CurrentPage unchanged,
            // so the last non-help page stays current and stored.
            if (!url.Contains("Help"))
            {
                Uri uri = new Uri(url);
                // For example, a URL whose path is "/orders/list" gives "orders/list".
                string path = uri.LocalPath.TrimStart('/');
                await SetCurrentPage(path);
            }
        }
        private async void Navigation_LocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // Exceptions from storage writes are caught and logged inside SetCurrentPage.
            await SetCurrentPageFromURLAsync(e.Location);
        }

        public async Task InitializeStateAsync()
        {
            try
            {
                var showUUIDFromStorage = await _localStorageOptions.GetItemAsync<bool?>(_showUUIDKey);
                await SetShowUUIDAsync(showUUIDFromStorage ?? false);

                var itemsPerPageFromStorage = await _localStorageOptions.GetItemAsync<int?>(_itemsPerPageKey);
                await SetItemsPerPageAsync(itemsPerPageFromStorage ?? 150);

                var concurrentremotetasksFromStorage = await _localStorageOptions.GetItemAsync<int?>(_concurrentremotetasksKey);
                await SetConcurrentRemoteTasksAsync(concurrentremotetasksFromStorage ?? 250);

                var showconsolelogFromStorage = await _localStorageOptions.GetItemAsync<bool?>(_showConsoleLogKey);
                await SetShowConsoleLogAsync(showconsolelogFromStorage ?? false);

                var showhelplogFromStorage = await _localStorageOptions.GetItemAsync<bool?>(_showHelpListKey);
                await SetShowHelpListAsync(showhelplogFromStorage ?? false);

                // When the app starts on a help URL, the page stored by the last SetCurrentPage
                // call is restored instead. If none is stored, it falls back to an empty string.
                if (_navigationManager.Uri.Contains("Help"))
                {
                    var lastpage= await _localStorageOptions.GetItemAsync<string?>(_lastPage);
                    await SetCurrentPage(lastpage??string.Empty);
                }
                else
                {
                    await SetCurrentPageFromURLAsync(_navigationManager.Uri);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error initializing global state");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no equality check, so every call writes to
        /// storage and notifies listeners.
        /// </summary>
        public async Task SetCurrentPage(string page)
        {
            CurrentPage = page;
            try
            {
                await _localStorageOptions.SetItemAsync(_lastPage, page);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving settings to local storage");
            }
            NotifyStateHasChanged();
        }

        public async Task SetShowUUIDAsync(bool flag)
        {
            // Returning early here avoids a storage write and a change notification when the value
            // is the same.
            if (flag == ShowUUID) // no changes 
                return;
            try
            {
                await _localStorageOptions.SetItemAsync(_showUUIDKey, flag);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving settings to local storage");
            }
            // The property is updated even if saving failed, so the in-memory value can differ
            // from the stored one until a later save succeeds.
            ShowUUID = flag;

            NotifyStateHasChanged();
        }

        public async Task SetItemsPerPageAsync(int number)
        {
            if (number == ItemsPerPage) // no changes 
                        return;
                    try
                    {
                        await _localStorageOptions.SetItemAsync(_itemsPerPageKey, number);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error saving settings to local storage");
                    }
                    ItemsPerPage = number;
                    NotifyStateHasChanged();
                }
        

        public async Task SetConcurrentRemoteTasksAsync(int number)
        {
            if (number == ConcurrentRemoteTasks) // no changes
                return;
            try
            {
                await _localStorageOptions.SetItemAsync(_concurrentremotetasksKey, number);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving settings to local storage");
            }
            ConcurrentRemoteTasks = number;

            NotifyStateHasChanged();
        }

        public async Task SetShowConsoleLogAsync(bool flag)
        {
            if (flag == ShowConsoleLog) // no changes
                return;
            try
            {
                await _localStorageOptions.SetItemAsync(_showConsoleLogKey, flag);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving settings to local storage");
            }
            ShowConsoleLog = flag;
            // ShowConsoleLog and ShowHelpList exclude each other. Turning one on turns the other
            // off, which also saves false for it and raises its own notification before this one.
            // During initialization, if both are stored as true, the help list is read last and
            // wins.
            if (flag)
            {
                await SetShowHelpListAsync(false);
            }
            NotifyStateHasChanged();
        }

        public async Task SetShowHelpListAsync(bool flag)
        {
            if (flag == ShowHelpList) // no changes
                return;
            try
            {
                await _localStorageOptions.SetItemAsync(_showHelpListKey, flag);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving settings to local storage");
            }
            ShowHelpList = flag;
            if (flag)
            {
                // This call cannot recurse back here, because its flag is false and false does not
                // trigger the other setter.
                await SetShowConsoleLogAsync(false);
            }

            NotifyStateHasChanged();
        }

        /// <summary>
        /// Resets all settings to default values.
        /// </summary> 
        public async Task ResetAsync()
        {
            // Each call goes through its setter, so only values that differ from the defaults are
            // written and notified.
            await SetItemsPerPageAsync(150);
            await SetConcurrentRemoteTasksAsync(250);
            await SetShowConsoleLogAsync(false);
            await SetShowUUIDAsync(false);
            await SetShowHelpListAsync(false);
            await SetShowHelpListAsync(false);
        }

        private void NotifyStateHasChanged()
        {
            // SomethingChanged is raised before OnChange on every state change.
            SomethingChanged?.Invoke(this, EventArgs.Empty);
            OnChange?.Invoke();
        }

        public void Dispose()
        {
            _navigationManager.LocationChanged -= Navigation_LocationChanged;
        }
    }
}
