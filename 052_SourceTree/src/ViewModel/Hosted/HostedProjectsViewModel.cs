/*
 * Lists the repositories of a chosen hosted account page by page. Only accounts that implement
 * IScmAccount are offered. Changing the account or the search text calls Reload, which cancels the
 * previous listing's token, clears the list and loads page 1. Setting IsAtBottom while more pages
 * exist appends the next page under the same token. Each page comes from
 * HostingHandler.GetRepositories, and a result that arrives after its token was cancelled is
 * dropped, so an old listing does not mix into a new one.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.View.Hosted;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Hosted
{
    /// <summary>
    /// The repositories of one hosted account, a page at a time: the next page loads when the list is
    /// scrolled to its end, and a search starts the listing over.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<HostedProjectsViewModel, HostedProjectsView>))]
    public class HostedProjectsViewModel : ReactiveObject
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(HostedProjectsViewModel));
        private IAccount _selectedAccount;
        private HostedRepo _selectedRepository;
        private string _searchText;
        private bool _isAtBottom;
        private bool _isLoading;
        private bool _hasMore;
        /// <summary>
        /// The last page that loaded; scrolling to the end requests _page + 1.
        /// </summary>
        private int _page;
        /// <summary>
        /// Source of the token for the current listing, replaced on each Reload.
        /// </summary>
        private CancellationTokenSource _loading;

        public HostedProjectsViewModel(IAccountManager accountManager)
        {
            AccountManager = accountManager;
            // A null manager or null account list yields an empty list.
            Accounts = new ObservableCollection<IAccount>(accountManager?.HostedAccounts?.Where(a => a is Api.Host.Scm.IScmAccount) ?? Enumerable.Empty<IAccount>());
        }

        public IAccountManager AccountManager { get; }

        public ObservableCollection<IAccount> Accounts { get; }

        public ObservableCollection<HostedRepo> Projects { get; } = new ObservableCollection<HostedRepo>();

        public IAccount SelectedAccount
        {
            get => _selectedAccount;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedAccount, value);
                // Reload is not awaited; failures inside LoadPage are logged there.
                _ = Reload();
            }
        }

        public HostedRepo SelectedRepository
        {
            get => _selectedRepository;
            set => this.RaiseAndSetIfChanged(ref _selectedRepository, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                _ = Reload();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        /// <summary>
        /// Set by the view while the list is scrolled near its end; the next page is then loaded.
        /// </summary>
        public bool IsAtBottom
        {
            get => _isAtBottom;
            set
            {
                this.RaiseAndSetIfChanged(ref _isAtBottom, value);
                // Only true triggers a load, and not while a page is loading, so repeated scroll
                // events during a load do not request the same page twice. For example, after page
                // 2 loads with HasMore set, reaching the end loads page 3.
                if (value && _hasMore && !IsLoading)
                    _ = LoadPage(_page + 1, _loading?.Token ?? CancellationToken.None);
            }
        }

        public void AutoSelectAccountIfNeeded()
        {
            // Picks the first account only when none is chosen; the setter then starts a reload.
            if (SelectedAccount == null && Accounts.Count > 0)
                SelectedAccount = Accounts[0];
        }

        private Task Reload()
        {
            // Cancelling the old source makes any page still in flight discard its result.
            _loading?.Cancel();
            _loading = new CancellationTokenSource();
            Projects.Clear();
            // Stops IsAtBottom from loading more until page 1 reports HasMore.
            _hasMore = false;
            return SelectedAccount == null ? Task.CompletedTask : LoadPage(1, _loading.Token);
        }

        private async Task LoadPage(int page, CancellationToken token)
        {
            // Captured before the await so the request uses the account current at the start.
            var account = SelectedAccount;
            if (account == null)
                return;
            IsLoading = true;
            try
            {
                var parameters = new HostingRepoListParams { Account = account };
                PaginatedCollection<HostedRepo> result = null;
                await HostingHandler.GetRepositories(parameters, (p, r) =>
                {
                    // The callback records the response's result, or null for a null response, and
                    // returns true only for a non-null, successful response.
                    result = r?.Result;
                    return r != null && r.Success;
                }, page, SearchText, token);
                // A cancelled listing or missing result adds nothing and leaves _page and _hasMore
                // unchanged.
                if (token.IsCancellationRequested || result == null)
                    return;
                _page = page;
                _hasMore = result.HasMore;
                foreach (var repo in result.Items ?? Enumerable.Empty<HostedRepo>())
                    Projects.Add(repo);
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, because the callers start loads without
                // awaiting them.
                Logger.LogError(ex, "Unable to list the account's repositories");
            }
            finally
            {
                // Cleared even after a failure, so a later scroll can request a page again.
                IsLoading = false;
            }
        }
    }
}
