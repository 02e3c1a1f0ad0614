using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using SafeNotes.Models;
using DriveItem = Microsoft.Graph.DriveItem;

namespace SafeNotes.Helpers
{
    /// <summary>
    /// OneDrive client for the cloud backups. The account signs in through MSAL, and the backups live in the app's
    /// own OneDrive folder (special/approot), reached through the Graph REST endpoints. The Graph address comes from
    /// the SAFENOTES_GRAPH_URL environment variable, or is the public Graph endpoint when that is not set.
    /// </summary>
    public class AzureSignIn
    {
        private const string ClientId = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Every chunk but the last must be a multiple of 320 KiB.
        /// </summary>
        private const int ChunkSize = 4 * 320 * 1024;

        private static readonly string[] Scopes = { "Files.ReadWrite.AppFolder" };

        /// <summary>
        /// Used for the file content and the upload chunks; the JSON calls go through AzureHelper.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        private readonly IPublicClientApplication _client;

        private IAccount _account;

        private AzureSignIn()
        {
            _client = PublicClientApplicationBuilder.Create(ClientId)
                .WithRedirectUri($"msal{ClientId}://auth")
                .Build();
        }

        public static AzureSignIn Instance { get; } = new AzureSignIn();

        /// <summary>
        /// True once a sign-in succeeded in this run; a token that can no longer be renewed silently clears it.
        /// </summary>
        public bool IsSignedIn => _account != null;

        private static string GraphUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("SAFENOTES_GRAPH_URL");
                return (string.IsNullOrEmpty(url) ? "https://graph.microsoft.com/v1.0" : url).TrimEnd('/');
            }
        }

        private static string AppFolderUrl => GraphUrl + "/me/drive/special/approot";

        /// <summary>
        /// Takes the account already known to MSAL without asking anything. Only when there is none, and interactive
        /// is true, the sign-in prompt is shown; a prompt the person closes leaves the app signed out.
        /// </summary>
        public async Task SignIn(bool interactive)
        {
            var accounts = await _client.GetAccountsAsync();
            try
            {
                _account = (await _client.AcquireTokenSilent(Scopes, accounts.FirstOrDefault()).ExecuteAsync()).Account;
            }
            catch (MsalUiRequiredException)
            {
                _account = null;
                if (!interactive)
                    return;
                try
                {
                    _account = (await _client.AcquireTokenInteractive(Scopes).ExecuteAsync()).Account;
                }
                catch (MsalException)
                {
                }
            }
        }

        public async Task SignOut()
        {
            foreach (var account in await _client.GetAccountsAsync())
            {
                await _client.RemoveAsync(account);
            }
            _account = null;
        }

        /// <summary>
        /// The backup files in the app folder, or null when signed out or when the listing fails. Folders are left
        /// out. The listing is followed page by page.
        /// </summary>
        public async Task<IEnumerable<DriveItem>> LoadFiles()
        {
            var token = await GetToken();
            if (token == null)
                return null;
            try
            {
                var items = new List<DriveItem>();
                var url = AppFolderUrl + "/children";
                while (url != null)
                {
                    var page = await AzureHelper.GetAsync<JObject>(url, token);
                    items.AddRange(page["value"].Where(x => x["file"] is JObject).Select(ToDriveItem));
                    url = (string)page["@odata.nextLink"];
                }
                return items;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The whole content of the file in memory, or null on any failure.
        /// </summary>
        public async Task<Stream> ImportFile(DriveItem item)
        {
            var token = await GetToken();
            if (token == null || item?.Id == null)
                return null;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, $"{GraphUrl}/me/drive/items/{Uri.EscapeDataString(item.Id)}/content"))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    using (var response = await Client.SendAsync(request))
                    {
                        if (!response.IsSuccessStatusCode)
                            return null;
                        return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<bool> DeleteFile(DriveItem item)
        {
            var token = await GetToken();
            if (token == null || item?.Id == null)
                return false;
            try
            {
                await AzureHelper.DeleteAsync<string>($"{GraphUrl}/me/drive/items/{Uri.EscapeDataString(item.Id)}", token);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads the backup's file into the app folder under its file name, replacing a file of that name, in
        /// chunks through an upload session. It signs in first (interactively if needed) when signed out. The new
        /// item's id is kept in Backup.OneDriveFileId, and saved when the backup is a stored row. Returns null when
        /// there is no account or file, or when a chunk is refused; a failed session request throws.
        /// </summary>
        public static async Task<DriveItem> UploadLargeBackupFile(Backup backup)
        {
            if (!Instance.IsSignedIn)
                await Instance.SignIn(true);
            var token = await Instance.GetToken();
            if (token == null || backup?.Path == null || !File.Exists(backup.Path) || new FileInfo(backup.Path).Length == 0)
                return null;

            var name = Path.GetFileName(backup.Path);
            var request = new JObject { ["item"] = new JObject { ["@microsoft.graph.conflictBehavior"] = "replace" } };
            var session = await AzureHelper.PostAsync<JObject, JObject>($"{AppFolderUrl}:/{Uri.EscapeDataString(name)}:/createUploadSession", request, token);
            var uploadUrl = (string)session["uploadUrl"];

            using (var file = File.OpenRead(backup.Path))
            {
                var buffer = new byte[ChunkSize];
                long offset = 0;
                while (offset < file.Length)
                {
                    var count = (int)Math.Min(ChunkSize, file.Length - offset);
                    file.Position = offset;
                    for (var read = 0; read < count;)
                    {
                        var n = await file.ReadAsync(buffer, read, count - read);
                        if (n == 0)
                            throw new EndOfStreamException();
                        read += n;
                    }

                    using (var content = new ByteArrayContent(buffer, 0, count))
                    {
                        content.Headers.ContentRange = new ContentRangeHeaderValue(offset, offset + count - 1, file.Length);
                        // The upload URL carries its own authorisation, so no bearer token is sent with it.
                        using (var response = await Client.PutAsync(uploadUrl, content))
                        {
                            if (!response.IsSuccessStatusCode)
                                return null;
                            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                            if (response.StatusCode == HttpStatusCode.Accepted)
                            {
                                // The service says where to go on ("12345-"); without that, the next chunk follows.
                                var next = (string)json["nextExpectedRanges"]?.FirstOrDefault();
                                offset = next != null ? long.Parse(next.Split('-')[0]) : offset + count;
                                continue;
                            }

                            var item = ToDriveItem(json);
                            backup.OneDriveFileId = item.Id;
                            if (backup.Id != null)
                                SqlHelper.Save(backup, false);
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A fresh access token for the signed-in account, or null when signed out.
        /// </summary>
        private async Task<string> GetToken()
        {
            if (_account == null)
                return null;
            try
            {
                return (await _client.AcquireTokenSilent(Scopes, _account).ExecuteAsync()).AccessToken;
            }
            catch (MsalUiRequiredException)
            {
                _account = null;
                return null;
            }
        }

        private static DriveItem ToDriveItem(JToken json)
        {
            return new DriveItem
            {
                Id = (string)json["id"],
                Name = (string)json["name"],
                Size = (long?)json["size"],
                CreatedDateTime = (DateTimeOffset?)json["createdDateTime"],
                LastModifiedDateTime = (DateTimeOffset?)json["lastModifiedDateTime"],
                File = json["file"] is JObject file ? new Microsoft.Graph.File { MimeType = (string)file["mimeType"] } : null,
            };
        }
    }
}
