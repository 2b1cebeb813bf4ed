/*
 * Wraps the Zipato v2 HTTP API behind IZipatoClient. LoginAsync must run first: it fetches
 * user/init for a session id and nonce, then sends a token built from the password and nonce to
 * user/login. Every later call goes through SendAsync, which builds the URL from BaseUrl (the
 * cloud URL, or port 8080 on strIPAddress with forceLocal) and adds the stored session id as a
 * cookie. SendAsync turns a 404 into null and throws on other failures. The box, attribute and
 * scene calls are thin wrappers on it, and CheckConnection folds every failure into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZipaTenant.Zipato.Interfaces;
using ZipaTenant.Zipato.Models;
using ZipaTenant.Zipato.Request;

namespace ZipaTenant.Zipato
{
    /// <summary>
    /// Speaks the Zipato v2 API, to the cloud or, with forceLocal, to the box at strIPAddress.
    /// Every call after user/init carries the session cookie of the last login.
    /// </summary>
    public class ZipatoClient : IZipatoClient
    {
        private readonly HttpClient _httpClient;
        private readonly bool _forceLocal;
        private readonly string _cloudUrl = Environment.GetEnvironmentVariable("ZIPATO_CLOUD_URL") ?? "https://my.zipato.com:443/zipato-web/v2/";
        private string _jsessionId;

        /// <summary>
        /// Read by BaseUrl on every request when forceLocal is on, so it must be set before the
        /// first call, including LoginAsync.
        /// </summary>
        public string strIPAddress { get; set; }

        public ZipatoClient(bool disposeClient, bool forceV2, bool forceLocal)
        {
            // The handler keeps no cookies, so the session travels only in the Cookie header that
            // SendAsync builds from _jsessionId.
            _httpClient = new HttpClient(new HttpClientHandler { UseCookies = false }, disposeClient);
            _forceLocal = forceLocal;
        }

        private string BaseUrl => _forceLocal
            ? "http://" + strIPAddress + ":8080/zipato-web/v2/"
            : _cloudUrl;

        /// <summary>
        /// Returns the answer's text, or null when the API has nothing under that path (404).
        /// </summary>
        private async Task<string> SendAsync(HttpMethod method, string path, string body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, BaseUrl + path);
            if (_jsessionId != null)
            {
                request.Headers.Add("Cookie", "JSESSIONID=" + _jsessionId);
            }
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            HttpResponseMessage response = await _httpClient.SendAsync(request);
            // Checked before EnsureSuccessStatusCode so that a 404 reaches callers as null; any
            // other non-2xx status throws HttpRequestException.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public async Task LoginAsync(string userNameEmail, string password)
        {
            // Cleared first so user/init goes out without the old cookie, and a failing init
            // leaves no earlier session behind.
            _jsessionId = null;
            InitResponse init = JsonConvert.DeserializeObject<InitResponse>(await SendAsync(HttpMethod.Get, "user/init"));
            _jsessionId = init.JSessionId;
            string token = Utils.GetToken(password, init.Nonce);
            LoginResponse login = JsonConvert.DeserializeObject<LoginResponse>(await SendAsync(HttpMethod.Get,
                "user/login?username=" + Uri.EscapeDataString(userNameEmail) + "&token=" + token));
            if (!login.Success)
            {
                throw new InvalidOperationException("Zipato login failed: " + login.Error);
            }
        }

        public async Task<Zipabox> GetZipaboxInfo()
        {
            // Only the first listed box is used; an empty list gives null.
            return JsonConvert.DeserializeObject<List<Zipabox>>(await SendAsync(HttpMethod.Get, "multibox/list")).FirstOrDefault();
        }

        public async Task<bool> CheckConnection()
        {
            try
            {
                Zipabox box = await GetZipaboxInfo();
                // An empty list, a box marked offline or any exception (no login, network error,
                // unreadable JSON) all give false.
                return box != null && box.Online;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<AttributeValue> GetAttributeValueAsync(Guid uuid)
        {
            string content = await SendAsync(HttpMethod.Get, "attributes/" + uuid + "/value");
            return content == null ? null : JsonConvert.DeserializeObject<AttributeValue>(content);
        }

        public Task SetOnOffStateAsync(Guid uuid, bool state)
        {
            return SetValueStateAsync(uuid, JsonConvert.SerializeObject(new { value = state }));
        }

        public Task SetValueStateAsync(Guid uuid, string body)
        {
            return SendAsync(HttpMethod.Put, "attributes/" + uuid + "/value", body);
        }

        public Task RunScene(Guid uuid)
        {
            // A GET runs the scene; an unknown scene's 404 becomes a null reply, so the task still
            // completes without error.
            return SendAsync(HttpMethod.Get, "scenes/" + uuid + "/run");
        }
    }
}
