/*
 * Builds OAuth 1.0 Authorization header values signed with HMAC-SHA256 for an endpoint described
 * by IntegrationWebAPIEntity. GenerateAuthorisationHeader creates a timestamp and nonce and passes
 * them, with the entity's URL, method, keys and secrets, to GenerateSignature. It then writes
 * those same values into the header, so the server can rebuild the identical base string.
 * GenerateSignature merges the URL's query parameters with the oauth_ parameters, encodes and
 * sorts them, builds the base string, and ComputeHash signs it with a key made from the two
 * secrets. UrlEncode is the single percent-encoding used for every one of these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using CYRINO.CORE.Entities;

namespace CYRINO.CORE.BLL
{
    public class OAuthHelper
    {
        private const string OAuthConsumerKey = "oauth_consumer_key";
        private const string OAuthNonce = "oauth_nonce";
        private const string OAuthSignatureMethod = "oauth_signature_method";
        private const string OAuthTimestamp = "oauth_timestamp";
        private const string OAuthToken = "oauth_token";
        private const string OAuthVersion = "oauth_version";
        /// <summary>
        /// Sent both as a signed parameter and in the header; the two must match for the server to
        /// verify the signature.
        /// </summary>
        private const string SignatureMethod = "HMAC-SHA256";

        public static string GenerateAuthorisationHeader(IntegrationWebAPIEntity item)
        {
            // Whole seconds since the Unix epoch in UTC; the int cast drops the fractional part.
            var timestamp = ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            // A GUID without dashes gives a 32-character hexadecimal nonce, which needs no
            // encoding.
            var nonce = Guid.NewGuid().ToString().Replace("-", "");

            var signature = GenerateSignature(new Uri(item.APIURL), item.RequestMethod, item.AuthorizationConsumerKey, item.AuthorizationConsumerSecret, nonce, timestamp, item.AuthorizationAccessToken, item.AuthorizationTokenSecret, "1.0");

            // Header values are inserted without encoding, except the signature, which
            // GenerateSignature has already encoded. The realm appears only in the header and is
            // not among the signed parameters.
            var authorisationHeader = "OAuth realm=\"" + item.AuthorizationRealm 
                + "\",oauth_consumer_key=\"" + item.AuthorizationConsumerKey 
                + "\",oauth_token=\"" + item.AuthorizationAccessToken 
                + "\",oauth_signature_method=\"" + SignatureMethod 
                + "\",oauth_timestamp=\"" + timestamp 
                + "\",oauth_nonce=\"" + nonce 
                + "\",oauth_version=\"1.0" 
                + "\",oauth_signature=\"" + signature + "\"";

            

            return authorisationHeader;
        }

        public static string GenerateSignature(Uri uri, string httpMethod, string consumerKey, string consumerSecret, string nonce, string timestamp, string token = null, string tokenSecret = null, string version = null)
        {
            var parameters = ConvertQueryStringToListOfKvp(uri.Query);

            AddParameter(parameters, OAuthConsumerKey, consumerKey);
            AddParameter(parameters, OAuthNonce, nonce);
            AddParameter(parameters, OAuthSignatureMethod, SignatureMethod);
            AddParameter(parameters, OAuthTimestamp, timestamp);
            // The token is signed only when non-empty and the version only when not blank, so the
            // header must include exactly the same ones.
            if (!string.IsNullOrEmpty(token)) AddParameter(parameters, OAuthToken, token);
            if (!string.IsNullOrWhiteSpace(version)) AddParameter(parameters, OAuthVersion, version);

            // OAuth 1.0 requires the encoded parameters sorted by key, then by value, in byte order.
            parameters = parameters.Select(x => new KeyValuePair<string, string>(UrlEncode(x.Key), UrlEncode(x.Value))).ToList();
            parameters.Sort((x, y) => x.Key == y.Key ? string.CompareOrdinal(x.Value, y.Value) : string.CompareOrdinal(x.Key, y.Key));

            var url = string.Format("{0}://{1}{2}{3}", uri.Scheme, uri.Host, ((uri.Scheme == "http" && uri.Port == 80) || (uri.Scheme == "https" && uri.Port == 443)) ? null : ":" + uri.Port, uri.AbsolutePath);
            // Produces "k1=v1&k2=v2…" from the already encoded pairs; TrimStart removes the
            // leading "&" added before the first pair.
            var s = string.Join(null, parameters.Select(x => string.Concat("&", x.Key, "=", x.Value))).TrimStart('&');
            // The parameter string is encoded a second time here, so "a=1&b=2" appears in the base
            // string as "a%3D1%26b%3D2".
            var data = $"{httpMethod.ToUpper()}&{UrlEncode(url)}&{UrlEncode(s)}";

            // The Base64 signature is percent-encoded, so "+", "/" and "=" become "%2B", "%2F" and
            // "%3D" before going into the header.
            return UrlEncode(ComputeHash(consumerSecret, tokenSecret, data));
        }

        /// <summary>
        /// 20 random bytes give a 28-character Base64 string.
        /// </summary>
        public static string GenerateNonce()
        {
            var bytes = new byte[20];

            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return Convert.ToBase64String(bytes);
        }

        private static List<KeyValuePair<string, string>> ConvertQueryStringToListOfKvp(string queryString)
        {
            // Only parameters with an "=" are kept. Names and values are URL-decoded; a value may
            // contain "=".
            return Regex.Matches(queryString, @"([^?&=]+)=.*?(?:&|$)")
                        .Cast<Match>()
                        .Select(x => x.Value.TrimEnd('&').Split(new[] { '=' }, 2))
                        .Select(x => new KeyValuePair<string, string>(HttpUtility.UrlDecode(x[0]), HttpUtility.UrlDecode(x[1])))
                        .ToList();
        }

        private static void AddParameter(ICollection<KeyValuePair<string, string>> parameters, string key, string value)
        {
            parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        private static string ComputeHash(string consumerSecret, string tokenSecret, string signatureData)
        {
            var asciiEncoding = new ASCIIEncoding();

            var data = asciiEncoding.GetBytes(signatureData);
            // The key is the encoded consumer secret, then "&", then the encoded token secret.
            // With consumer secret "cs" and no token secret, the key is "cs&", with the ampersand
            // kept.
            var key = asciiEncoding.GetBytes(UrlEncode(consumerSecret) + "&" + (string.IsNullOrEmpty(tokenSecret) ? string.Empty : UrlEncode(tokenSecret)));
            var hmac = new HMACSHA256
            {
                Key = key
            };

            // ASCII encoding is enough for both the key and the data, because percent-encoding has
            // already reduced them to ASCII characters.
            return Convert.ToBase64String(hmac.ComputeHash(data));

        }
        
        private static string UrlEncode(string value)
        {
            // Empty input gives an empty string. This affects the empty token secret above.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // RFC 5849 3.6: unreserved characters stay as they are and every other UTF-8 byte is
            // percent-encoded in upper case, for example "/" becomes "%2F" and " " becomes "%20".
            return string.Concat(Encoding.UTF8.GetBytes(value)
                        .Select(b => "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~".IndexOf((char)b) >= 0 ? ((char)b).ToString() : "%" + b.ToString("X2")));
        }

    }

}
