/*
 * Fetches this device's playlist from the backend with an HTTP GET that sends the device
 * fingerprint as a bearer token. The constructor captures the fingerprint and the device API base
 * URL once, and GetPlaylist builds a new request on each call.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Common;
using Microsoft.Extensions.Logging;
using Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.SignalR.Client;
using System.Text.Json;
using User.Interfaces;

namespace User.Services.Services
{
    public sealed class BackendClient
    {
        private readonly string deviceFingerprint;
        private readonly string serverUrl;

        private readonly HttpClient httpClient;
        private readonly ILogger<BackendClient> logger;

        /// <summary>
        /// SystemInfo gives the device fingerprint, sent as the bearer token.
        /// </summary>
        public BackendClient(HttpClient httpClient, ConfigGeneral config,
                            SystemInfo systemInfo,
                            ILogger<BackendClient> logger)
        {
            this.httpClient = httpClient;
            this.logger = logger;

            deviceFingerprint = systemInfo.DeviceFingerprint;
            // Device endpoints hang off this base; the playlist is requested at serverUrl plus
            // "/playlist".
            serverUrl = config.ServerUrl + "/api/device";
        }

        /// <summary>
        /// Загружает плейлист с сервера по API хеша устройства
        /// </summary>
        public async Task<Result<DPlaylist>> GetPlaylist()
        {
            var url = $"{serverUrl}/playlist";

            logger.LogInformation("Fetching playlist from {0}", url);

            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            // The header is set on this request rather than on the client's default headers, so
            // the shared HttpClient is left unchanged.
            req.Headers.Authorization = System.Net.Http.Headers.AuthenticationHeaderValue.Parse($"Bearer {deviceFingerprint}");
            // Network errors are not caught here; they reach the caller as exceptions, not as a
            // failed Result.
            using var response = await httpClient.SendAsync(req);

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("Failed to fetch playlist. Status Code: {0}", response.StatusCode);
                // Any non-success status becomes a failed Result carrying the status code.
                return Result.Failure<DPlaylist>($"Failed to fetch playlist. Status Code: {response.StatusCode}");
            }

            // The deserialized body turns into a successful Result through the library's implicit
            // conversion.
            return await response.Content.ReadFromJsonAsync<DPlaylist>();
        }
    }
}
