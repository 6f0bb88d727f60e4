/*
 * Exposes to COM callers blocking HTTP helpers that post JSON, fetch status, and query license and
 * time-zone endpoints, plus an AES helper that wraps ciphertext in a small JSON envelope. Each
 * HTTP method builds and disposes its own HttpClient with a Basic authorization header from a
 * fixed name:password pair, waits synchronously on the async task, and returns the response body
 * as a string, so COM clients never see a Task. PostData and GetStatus forward to PostDataAsync
 * and GetDataAsync, and EncryptData takes its key from GetKey and passes it to EncryptString.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.IO;

namespace SyraLin
{
    /// <summary>
    /// Implements IPostData so COM clients can call through the interface; the class has no fields,
    /// so calls share no state.
    /// </summary>
    [ComVisible(true)]
    // Interface for access DLL (SyraLin) to BeldeLin Cloud.
    public class DataPostDll : IPostData
    {
        [ComVisible(true)]
        public string PostData(string url, string data, string apiPath)
        {
            // Despite the callee's name, this blocks until the body is read, returning either that
            // body or an exception's text.
            return PostDataAsync(url, data, apiPath);
        }
        [ComVisible(true)]
        public string GetStatus(string url)
        {
            // A non-success status yields an empty string rather than an error.
            return GetDataAsync(url);
        }
        [ComVisible(true)]
        public string PostDataAsync(string url, string data, string apiPath)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(url);
                    string authInfo = string.Format("{0}:{1}", "CLOUD_USER", "CLOUD_PASSWORD");
                    // The Basic value is base64 of the UTF-8 "name:password" text, e.g. "a:b"
                    // encodes to "YTpi".
                    string convertString = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
                    //logic for cross verification the request
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", convertString);
                    HttpContent httpContent = new StringContent(data);
                    // StringContent sets text/plain with a UTF-8 charset; only the media type is
                    // replaced, so the charset parameter stays.
                    httpContent.Headers.ContentType.MediaType = "application/JSON";

                    // apiPath is resolved relative to BaseAddress.
                    var task = httpClient.PostAsync(apiPath, httpContent);
                    //to handle exception if webserver is down or accout has been disabled
                    try
                    {
                        // If the task faults or is cancelled, Wait throws AggregateException,
                        // which the outer catch turns into the returned text.
                        while (!task.IsCompleted)
                        {
                            task.Wait();
                        }
                    }
                    catch (System.Net.WebException)
                    {
                    }
                    // The body is returned for any status code, error responses included, since
                    // IsSuccessStatusCode is not checked here.
                    return task.Result.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception ex)
            {
                // Callers get exception text in the same string as a real response and must tell
                // them apart themselves.
                return ex.ToString();
            }
        }
        [ComVisible(true)]
        public string GetDataAsync(string url)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(url);
                string authInfo = string.Format("{0}:{1}", "CLOUD_USER", "CLOUD_PASSWORD");
                string convertString = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
                //logic for cross verification the request
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", convertString);
                // An absolute url overrides BaseAddress; nothing is caught here, so a network
                // failure reaches the caller as an AggregateException.
                var response = httpClient.GetAsync(url).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {
                    using (HttpContent content = response.Content)
                    {
                        result = content.ReadAsStringAsync().Result;
                    }
                }
                return result;
            }
        }
        [ComVisible(true)]
        public string AutorizeUser(string url, string userID, string password)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                // Both values are URL-escaped and null becomes empty, e.g. "a b" and null give
                // "?userID=a%20b&password=".
                string finalUrl = url + "/GetLicense?userID=" + Uri.EscapeDataString(userID ?? "") + "&password=" + Uri.EscapeDataString(password ?? "");
                httpClient.BaseAddress = new Uri(url);
                string authInfo = string.Format("{0}:{1}", "CLOUD_USER", "CLOUD_PASSWORD");
                string convertString = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
                //logic for cross verification the request
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", convertString);
                var response = httpClient.GetAsync(finalUrl).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {
                    using (HttpContent content = response.Content)
                    {
                        result = content.ReadAsStringAsync().Result;
                    }
                }
                return result;
            }
        }
        [ComVisible(true)]
        public string GetTimeZone(string url, string userID, string password)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                // Same request shape as AutorizeUser; only the endpoint segment differs.
                string finalUrl = url + "/GetTimeZone?userID=" + Uri.EscapeDataString(userID ?? "") + "&password=" + Uri.EscapeDataString(password ?? "");
                httpClient.BaseAddress = new Uri(url);
                string authInfo = string.Format("{0}:{1}", "CLOUD_USER", "CLOUD_PASSWORD");
                string convertString = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
                //logic for cross verification the request
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", convertString);
                var response = httpClient.GetAsync(finalUrl).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {
                    using (HttpContent content = response.Content)
                    {
                        result = content.ReadAsStringAsync().Result;
                    }
                }
                return result;
            }
        }
        //Encrypt the data
        [ComVisible(true)]
        public string EncryptData(string data)
        {
            string key = this.GetKey();
            var keyByte = Encoding.ASCII.GetBytes(key);
            // Sixteen bytes matches the AES block size that EncryptString needs for the IV.
            var ivArray = new byte[16];
            return this.EncryptString(data, keyByte, ivArray);

        }

        //Method for encryption
        public string EncryptString(string plainText, byte[] key, byte[] iv)
        {
            var aesAlg = Aes.Create();
            aesAlg.Mode = CipherMode.CBC;
            //Truncate the key to 16 bytes
            byte[] newKey = new byte[16];
            // Only the first 16 key bytes are used, giving AES-128; a key shorter than 16 bytes
            // makes Array.Copy throw ArgumentException.
            Array.Copy(key, 0, newKey, 0, 16);
            aesAlg.Key = newKey;
            aesAlg.IV = iv;
            // Create an encryptor to perform the stream transform.
            using (aesAlg)
            using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
            {
                var encryptor = aesAlg.CreateEncryptor();

                using (encryptor)
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                    csEncrypt.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock writes the padded last block so ToArray holds the full
                    // ciphertext; with the default PKCS7 padding, 5 plaintext bytes become 16.
                    csEncrypt.FlushFinalBlock();
                    var encrypted = msEncrypt.ToArray();
                    msEncrypt.Close();
                    csEncrypt.Close();

                    string convertString = Convert.ToBase64String(encrypted, 0, encrypted.Length);
                    convertString = "'" + convertString + "'";
                    // For ciphertext "abc=" the result is { "SendLiveData" :'abc=' }.
                    return "{ \"SendLiveData\" :" + convertString + " }";

                }
            }
        }
        // Getting the key
        public string GetKey()
        {
            // These 16 characters ASCII-encode to exactly the 16 bytes EncryptString copies.
            string key = "YOUR_16BYTE_KEY_";
            return key;
        }
    }
}
