/*
 * Tests the failure handler, the notifications manager and the SSH key manager, each resolved from
 * a fresh AppParts composition whose Dialogs records every dialog and answers from its queue. Flag
 * is a minimal notification that raises DismissRequested unless it is Silent. Agent records each
 * launch and kill in Calls, so a test can see which agent received them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Localisation;
using SourceTree.Notifications;
using SourceTree.Security;
using SourceTree.Shared;
using Xunit;

namespace SourceTree.Tests.App
{
    /// <summary>
    /// The program's own services, composed from the core assembly: failures reach the user,
    /// notifications are raised and dismissed, the chosen SSH agent is the one driven.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void FailureShownToUserOnlyWhenAsked()
        {
            using var container = AppParts.Compose(out var dialogs);
            var handler = container.GetExportedValue<IFailureHandler>();

            // With the last argument false, no dialog is shown; with true, exactly one error
            // dialog appears, with the exit code in its message and the output as its details.
            handler.HandleGeneralTaskFailure("/repo", "git", 128, "fatal: not a git repository", false);
            Assert.Empty(dialogs.Shown);

            handler.HandleGeneralTaskFailure("/repo", "git", 128, "fatal: not a git repository", true);
            var shown = Assert.Single(dialogs.Shown);
            Assert.Equal(NotificationIconNames.Error, shown.Icon);
            Assert.Contains("128", shown.Message);
            Assert.Equal("fatal: not a git repository", shown.Details);
        }

        private class Flag : IFlagNotification
        {
            public string Title => "t";
            public string Message => "m";
            /// <summary>
            /// Fixed for each instance, so pushing the same flag twice is one notification.
            /// </summary>
            public Guid Uid { get; } = Guid.NewGuid();
            public bool CanDismissForever => true;
            public bool DismissedForever => false;
            public string DismissForeverSettingName { get; set; }
            public bool Silent { get; set; }
            public event EventHandler DismissRequested;

            public Task Dismiss(bool forever = false)
            {
                // A silent flag dismisses without raising the event, which shows whether the
                // manager removes a flag itself when it dismisses one.
                if (!Silent)
                    DismissRequested?.Invoke(this, EventArgs.Empty);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task FlagNotificationsRaisedAndDismissed()
        {
            using var container = AppParts.Compose(out var dialogs);
            var manager = container.GetExportedValue<INotificationsManager>();
            var flag = new Flag();

            manager.PushFlagNotification(flag);
            // A second push of the same instance leaves the count at 1.
            manager.PushFlagNotification(flag);
            Assert.Equal(1, manager.FlagNotificationCount);
            // Dismiss raises DismissRequested, and after it the manager's count is back to 0.
            await flag.Dismiss();
            Assert.Equal(0, manager.FlagNotificationCount);

            // With the dismiss-forever setting true, a flag naming that setting is not added.
            container.GetExportedValue<IConfigurationManager>().SetSettingValue("NotificationGettingStartedShown", true);
            manager.PushFlagNotification(new Flag { DismissForeverSettingName = "NotificationGettingStartedShown" });
            Assert.Equal(0, manager.FlagNotificationCount);
            container.GetExportedValue<IConfigurationManager>().SetSettingValue("NotificationGettingStartedShown", false);

            var shown = new TaskCompletionSource<bool>();
            // The condition is true, so the flag is pushed and the callback receives true. The
            // count is 1 because the first flag was already dismissed.
            Assert.True(manager.PushFlagNotificationConditional(new Flag(), () => true, shown.SetResult, 10));
            Assert.True(await shown.Task);
            Assert.Equal(1, manager.FlagNotificationCount);
            // With the condition false, nothing is pushed and the call returns false; a null
            // callback is accepted here.
            Assert.False(manager.PushFlagNotificationConditional(new Flag(), () => false, null, 0));
        }

        [Fact]
        public async Task FlagDismissedFromTheFlagLeavesTheListThoughItRaisesNothing()
        {
            using var container = AppParts.Compose(out var dialogs);
            var manager = (NotificationsManagerBase)container.GetExportedValue<INotificationsManager>();
            var flag = new Flag { Silent = true };

            manager.PushFlagNotification(flag);
            // A dismissal started by the manager removes the flag even though the flag raises
            // nothing.
            await manager.DismissFlagNotification(flag);
            Assert.Equal(0, manager.FlagNotificationCount);
        }

        [Fact]
        public void DialogsAnswerWithTheChosenButton()
        {
            using var container = AppParts.Compose(out var dialogs);
            var manager = container.GetExportedValue<INotificationsManager>();

            var suppressed = (bool?)null;
            // Button index 1 comes back as Labels.No, and the ticked box reaches the callback as
            // true.
            dialogs.Answers.Enqueue((1, true));
            Assert.Equal(Labels.No, manager.MaybeShowNotificationDialogWithYesConfirmation("t", "m", false, b => suppressed = b).Result);
            Assert.True(suppressed);
            // Passing true returns Yes without showing a dialog, so Shown still holds only the
            // first one.
            Assert.Equal(Labels.Yes, manager.MaybeShowNotificationDialogWithYesConfirmation("t", "m", true, b => suppressed = false).Result);
            Assert.Single(dialogs.Shown);

            dialogs.Answers.Enqueue((1, false));
            // Answer 1 picks the second command link, whose function returns "B".
            var picked = manager.ShowCommandLinkDialog("t", "m", null, new List<Tuple<string, Func<string>>> { Tuple.Create("a", (Func<string>)(() => "A")), Tuple.Create("b", (Func<string>)(() => "B")) });
            Assert.Equal("B", picked.Value);
            // The queue is now empty, so Show returns null, giving None here and no custom result
            // below.
            Assert.True(manager.ShowNotificationDialog("t", "m", Tuple.Create("go", (Func<int>)(() => 1))).IsNone);
            Assert.Null(manager.ShowCommandLinkDialogResult("t", "m", null, new[] { "x" }).CustomButtonResult);
        }

        private class Agent : ISshKeyAgent
        {
            public List<string> Calls { get; } = new();
            public SSHClient Type { get; set; }
            public bool IsEnabled => true;
            public bool IsAgentRunning { get; set; }
            public string DefaultSshKeyPath => Type + ".key";
            /// <summary>
            /// With no key path, the agent gets null or an empty string, both of which record as
            /// "launch ".
            /// </summary>
            public void Launch(bool promptForKeyIfBlank, string keyfile) { Calls.Add("launch " + keyfile); IsAgentRunning = true; }
            public void Kill() { Calls.Add("kill"); IsAgentRunning = false; }
            /// <summary>
            /// Writes the agent's client type, so the environment shows which agent set it.
            /// </summary>
            public void SetEnvironment(StringDictionary env) => env["SSH_AUTH_SOCK"] = Type.ToString();
        }

        [Fact]
        public void SshRequestsGoToTheChosenClientsAgent()
        {
            using var container = AppParts.Compose(out _);
            Agent putty = new Agent { Type = SSHClient.PuTTY }, openssh = new Agent { Type = SSHClient.OpenSSH };
            // Both agents are exported under the same contract, so the manager must choose between
            // them by client type.
            container.ComposeExportedValue<ISshKeyAgent>(putty);
            container.ComposeExportedValue<ISshKeyAgent>(openssh);
            var settings = container.GetExportedValue<IConfigurationManager>();
            var old = settings.GetSettingValue("SSHClientType", SSHClient.PuTTY);
            settings.SetSettingValue("SSHClientType", SSHClient.OpenSSH);
            try
            {
                var manager = container.GetExportedValue<ISshKeyManager>();
                manager.LaunchSshAgent(false);
                manager.LaunchSshAgent(false, "/keys/id_rsa");
                Assert.Equal(new[] { "launch ", "launch /keys/id_rsa" }, openssh.Calls);
                Assert.Empty(putty.Calls);
                Assert.Equal("OpenSSH.key", manager.GetDefaultSshKeyPath);
                var env = new StringDictionary();
                manager.SetEnvironment(env);
                Assert.Equal("OpenSSH", env["SSH_AUTH_SOCK"]);
                manager.KillSshAgent();
                // Reads the agent's own flag, which Kill cleared.
                Assert.False(manager.IsSshAgentRunning());
                Assert.Empty(putty.Calls);
            }
            finally
            {
                settings.SetSettingValue("SSHClientType", old);
            }
        }
    }
}
