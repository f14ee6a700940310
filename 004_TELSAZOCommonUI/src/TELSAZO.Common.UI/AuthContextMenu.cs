/*
 * Builds and shows an account popup menu for the signed-in user, or starts sign-in when no user is
 * authenticated. Build reads the shared AuthContext state to label the menu. It attaches click
 * handlers that refresh tokens or sign out through AuthContext, and adds optional About and
 * heartbeat entries from AuthMenuOptions. Background work runs on thread-pool tasks, and each
 * message box those tasks raise is sent through Application.Instance.Invoke, so dialogs are
 * created on the UI thread.
 */
using TELSAZO.Auth.Client;
using TELSAZO.Auth.Core.Models;
using TELSAZO.Common.UI.Dialogs;
using TELSAZO.Common.UI.Utilities;
using Eto.Forms;

namespace TELSAZO.Common.UI;

public static class AuthContextMenu
{
    /// <summary>
    /// Returns null when sign-in was started instead of a menu, so callers must handle a null
    /// result. Otherwise the menu is already shown at anchor by the time it is returned.
    /// </summary>
    public static ContextMenu? Build(AuthMenuOptions options, Control anchor)
    {
        if (!AuthContext.CurrentUser.IsAuthenticated)
        {
            // The login task is discarded and never awaited, so its failures surface only through
            // the error box in the catch below.
            _ = Task.Run(async () =>
            {
                try
                {
                    await AuthContext.LoginAsync();
                }
                catch (Exception ex)
                {
                    Application.Instance.Invoke(() =>
                    {
                        TelsazoMessageBox.Show(
                            options.MessageBoxBranding ?? new TelsazoMessageBoxOptions(),
                            $"Sign in failed: {ex.Message}",
                            MessageBoxType.Error);
                    });
                }
            });
            return null;
        }

        var menu = new ContextMenu();

        // Falls back to the email when Name is null, empty or whitespace: a Name of "  " shows the
        // email instead.
        var userDisplay = string.IsNullOrWhiteSpace(AuthContext.CurrentUser.Name)
            ? AuthContext.CurrentUser.Email
            : AuthContext.CurrentUser.Name;
        // Disabled, so the identity line acts as a header and cannot be clicked.
        menu.Items.Add(new ButtonMenuItem { Text = userDisplay, Enabled = false });
        menu.Items.AddSeparator();

        // The account entry is added only when AccountUrl is not blank, which is what makes the
        // null-forgiving use inside the handler hold.
        if (!string.IsNullOrWhiteSpace(options.AccountUrl))
        {
            var accountItem = new ButtonMenuItem { Text = options.MyAccountLabel };
            accountItem.Click += (_, _) => LinkUtilities.OpenUrl(options.AccountUrl!);
            menu.Items.Add(accountItem);
        }

        var refreshItem = new ButtonMenuItem { Text = options.RefreshLabel };
        refreshItem.Click += (_, _) =>
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    // The bool result only chooses which message is shown below. A false result
                    // still goes on to fetch the user and refresh AuthContext.
                    var refreshed = await AuthContext.Client.ForceRefreshTokensAsync();
                    var refreshedUser = await AuthContext.Client.GetCurrentUserAsync();

                    await AuthContext.RefreshAsync();

                    Application.Instance.Invoke(() =>
                    {
                        // A non-blank name wins. Otherwise the refreshed user's email is used, and
                        // if the lookup returned null, the cached current user's email.
                        var displayName = string.IsNullOrWhiteSpace(refreshedUser?.Name)
                            ? refreshedUser?.Email ?? AuthContext.CurrentUser.Email
                            : refreshedUser.Name;
                        TelsazoMessageBox.Show(
                            options.MessageBoxBranding ?? new TelsazoMessageBoxOptions(),
                            refreshed
                                ? $"Token refreshed.\nSigned in as: {displayName}"
                                : "Token refresh failed — you may need to sign in again.",
                            MessageBoxType.Information);
                    });
                }
                catch (Exception ex)
                {
                    Application.Instance.Invoke(() =>
                    {
                        TelsazoMessageBox.Show(
                            options.MessageBoxBranding ?? new TelsazoMessageBoxOptions(),
                            $"Token refresh failed: {ex.Message}",
                            MessageBoxType.Error);
                    });
                }
            });
        };
        menu.Items.Add(refreshItem);

        var signOutItem = new ButtonMenuItem { Text = options.SignOutLabel };
        signOutItem.Click += (_, _) =>
        {
            // Logout starts only when the user answers Yes. Its task is discarded, so errors from
            // it are not shown here.
            if (TelsazoMessageBox.Show(
                    options.MessageBoxBranding ?? new TelsazoMessageBoxOptions(),
                    options.SignOutConfirm,
                    options.SignOutTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxType.Question) == DialogResult.Yes)
            {
                _ = AuthContext.LogoutAsync();
            }
        };
        menu.Items.Add(signOutItem);

        // Adds a single separator before the optional group, and only when at least one callback
        // is set, so the menu never ends in a stray separator.
        if (options.OnAbout is not null || options.OnTestHeartbeat is not null)
            menu.Items.AddSeparator();

        if (options.OnAbout is not null)
        {
            var aboutItem = new ButtonMenuItem { Text = options.AboutLabel };
            aboutItem.Click += (_, _) => options.OnAbout!();
            menu.Items.Add(aboutItem);
        }

        if (options.OnTestHeartbeat is not null)
        {
            // Unlike the other entries, this label is fixed and is not taken from the options.
            var heartbeatItem = new ButtonMenuItem { Text = "Test Heartbeat" };
            heartbeatItem.Click += (_, _) => options.OnTestHeartbeat!();
            menu.Items.Add(heartbeatItem);
        }

        menu.Show(anchor);
        return menu;
    }
}

/// <summary>
/// Settings for Build: display labels with English defaults, and branding shared by every message
/// box (a default TelsazoMessageBoxOptions is used when it is null). It also holds the callbacks
/// and URL whose presence decides which entries appear.
/// </summary>
public class AuthMenuOptions
{
    public TelsazoMessageBoxOptions? MessageBoxBranding { get; set; }
    public string MyAccountLabel { get; set; } = "My Account";
    public string RefreshLabel { get; set; } = "Refresh Token";
    public string SignOutLabel { get; set; } = "Sign Out";
    public string SignOutConfirm { get; set; } = "Are you sure you want to sign out?";
    public string SignOutTitle { get; set; } = "Sign Out";
    public string AboutLabel { get; set; } = "About";
    public Action? OnAbout { get; set; }
    public string? AccountUrl { get; set; }
    public Action? OnTestHeartbeat { get; set; }
}
