// Stand-in for the Twitter sign-in (OAuth 1.0a) library: no server is asked; the token requests
// answer one frame later with a fresh token, and the authorize page is opened through
// Application.OpenURL.
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class TwitterToken
{
    public readonly string Token;
    public readonly string TokenSecret;
    public readonly bool CallbackComfirmed;

    public TwitterToken(string token, string tokenSecret, bool callbackComfirmed)
    {
        Token = token;
        TokenSecret = tokenSecret;
        CallbackComfirmed = callbackComfirmed;
    }
}

public static class OAuthApi
{
    private const string Unreserved = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~";

    /// <summary>
    /// Percent-encodes every UTF-8 byte outside the unreserved set, as OAuth requires.
    /// </summary>
    public static string UrlEncode(string value)
    {
        var result = new StringBuilder();
        foreach (var b in Encoding.UTF8.GetBytes(value))
        {
            if (Unreserved.IndexOf((char)b) >= 0)
                result.Append((char)b);
            else
                result.Append('%').Append(b.ToString("X2"));
        }
        return result.ToString();
    }

    public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, string callbackUrl, Action<bool, TwitterToken> callback)
    {
        yield return null;
        callback(true, new TwitterToken(NewKey(), NewKey(), true));
    }

    public static IEnumerator ConvertRequestToken(string consumerKey, string consumerSecret, TwitterToken requestToken, Action<bool, TwitterToken> callback)
    {
        yield return null;
        callback(true, new TwitterToken(NewKey(), NewKey(), true));
    }

    public static void OpenAuthorizationPage(string token)
    {
        Application.OpenURL("https://api.twitter.com/oauth/authorize?oauth_token=" + UrlEncode(token));
    }

    private static string NewKey()
    {
        return Guid.NewGuid().ToString("N");
    }
}
