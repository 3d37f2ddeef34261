// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init and read-permission login, answered on a later
// frame. A login makes a token for this run (the user id is a number derived from the device id, the token string is
// "<user id>|<random>"), or is cancelled when host setting "fb-cancel" is present.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Stubs;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
        string Error { get; }
        bool Cancelled { get; }
        AccessToken AccessToken { get; }
    }

    class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = DateTime.UtcNow.AddDays(60);
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; } }

        public static void Init(InitDelegate onInitComplete = null)
        {
            LaterFrames.Add(() => { IsInitialized = true; if (onInitComplete != null) onInitComplete(); });
        }

        public static void ActivateApp()
        {
            if (!IsInitialized) throw new InvalidOperationException("FB.Init() has to be called first");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LaterFrames.Add(() =>
            {
                LoginResult result = new LoginResult();
                if (!IsInitialized) result.Error = "FB.Init() has to be called first";
                else if (HostSettings.Has("fb-cancel")) result.Cancelled = true;
                else
                {
                    // The user id always has 15 digits, from 100000000000000 to 999999999999999,
                    // and is the same on every login from one device; in the SDK it comes from the
                    // Facebook account.
                    byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
                    string userId = (100000000000000UL + BitConverter.ToUInt64(hash, 0) % 900000000000000UL).ToString();
                    AccessToken.CurrentAccessToken = result.AccessToken = new AccessToken(userId + "|" + Guid.NewGuid().ToString("N"), userId);
                }
                if (callback != null) callback(result);
            });
        }

        public static class Mobile
        {
            /// <summary>
            /// This stub takes no callback and only renews the expiry to 60 days from now, keeping
            /// the token string; the SDK's method accepts an optional
            /// FacebookDelegate&lt;IAccessTokenRefreshResult&gt; that receives the refresh result.
            /// </summary>
            public static void RefreshCurrentAccessToken()
            {
                LaterFrames.Add(() =>
                {
                    AccessToken t = AccessToken.CurrentAccessToken;
                    if (t != null) AccessToken.CurrentAccessToken = new AccessToken(t.TokenString, t.UserId);
                });
            }
        }
    }
}
