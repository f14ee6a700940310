// Plain stand-in for the TELSAZO sign-in service client (the service cannot be had here).
// No account is built in: LoginAsync signs in the account that the settings (environment variables)
// TELSAZO_AUTH_NAME and TELSAZO_AUTH_EMAIL name, and fails when neither is set.
using System.ComponentModel;
using TELSAZO.Auth.Core.Models;

namespace TELSAZO.Auth.Core.Models
{
    /// <summary>The signed-in user; raises PropertyChanged for Name and IsAuthenticated.</summary>
    public sealed class AuthUser : INotifyPropertyChanged
    {
        public string? Name { get; private set; }
        public string? Email { get; private set; }
        public bool IsAuthenticated { get; private set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        internal void Set(string? name, string? email, bool authenticated)
        {
            (Name, Email, IsAuthenticated) = (name, email, authenticated);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAuthenticated)));
        }
    }
}

namespace TELSAZO.Auth.Client
{
    public sealed class AuthClient
    {
        /// <summary>True only while signed in: there is a session whose tokens can be refreshed.</summary>
        public Task<bool> ForceRefreshTokensAsync() => Task.FromResult(AuthContext.CurrentUser.IsAuthenticated);

        public Task<AuthUser?> GetCurrentUserAsync()
            => Task.FromResult(AuthContext.CurrentUser.IsAuthenticated ? AuthContext.CurrentUser : null);
    }

    public static class AuthContext
    {
        public static AuthUser CurrentUser { get; } = new();
        public static AuthClient Client { get; } = new();

        public static Task LoginAsync()
        {
            string? name = Environment.GetEnvironmentVariable("TELSAZO_AUTH_NAME");
            string? email = Environment.GetEnvironmentVariable("TELSAZO_AUTH_EMAIL");
            if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(email))
                throw new InvalidOperationException("no account is configured (set TELSAZO_AUTH_NAME or TELSAZO_AUTH_EMAIL)");
            CurrentUser.Set(name, email, true);
            return Task.CompletedTask;
        }

        public static Task LogoutAsync()
        {
            CurrentUser.Set(null, null, false);
            return Task.CompletedTask;
        }

        /// <summary>Nothing to fetch: the stand-in's session lives in this process.</summary>
        public static Task RefreshAsync() => Task.CompletedTask;
    }
}
