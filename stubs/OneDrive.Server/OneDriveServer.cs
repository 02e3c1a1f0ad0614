// Stand-in for the Microsoft Graph OneDrive service (out of reach here): a 127.0.0.1 HTTP server for the drive endpoints the app calls, files kept in a folder.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace OneDrive.Server
{
    /// <summary>
    /// Serves POST /token (form field username), and with that bearer token: GET me/drive/special/approot/children,
    /// POST me/drive/special/approot:/{name}:/createUploadSession, GET me/drive/items/{id}/content and
    /// DELETE me/drive/items/{id}. The upload URL takes PUTs with Content-Range and needs no token, as in Graph.
    /// </summary>
    public sealed class OneDriveServer : IDisposable
    {
        private const int MaxSmallBody = 64 * 1024;

        private static readonly Regex CreateSessionPath = new Regex("^/me/drive/special/approot:/([^/]+):/createUploadSession$");
        private static readonly Regex ContentPath = new Regex("^/me/drive/items/([^/]+)/content$");
        private static readonly Regex ItemPath = new Regex("^/me/drive/items/([^/]+)$");
        private static readonly Regex UploadPath = new Regex("^/upload/([0-9a-f]{32})$");
        private static readonly Regex ContentRange = new Regex(@"^bytes (\d+)-(\d+)/(\d+)$");

        private readonly string _folder;
        private readonly string _uploads;
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        private HttpListener _listener;
        private Task _loop;

        public OneDriveServer(string folder)
        {
            _folder = Path.GetFullPath(folder);
            _uploads = Path.Combine(_folder, ".uploads");
        }

        /// <summary>http://127.0.0.1:{port}, without a trailing slash; set once Start has run.</summary>
        public string BaseUrl { get; private set; }

        public void Start()
        {
            if (_listener != null)
                throw new InvalidOperationException("The server is already started.");
            Directory.CreateDirectory(_folder);
            for (var attempt = 1; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                    listener.Close();
                    continue;
                }
                _listener = listener;
                BaseUrl = $"http://127.0.0.1:{port}";
                break;
            }
            _loop = Task.Run(Serve);
        }

        public void Stop()
        {
            var listener = _listener;
            if (listener == null)
                return;
            _listener = null;
            listener.Close();
            _loop.Wait(TimeSpan.FromSeconds(10));
            _sessions.Clear();
            if (Directory.Exists(_uploads))
                Directory.Delete(_uploads, true);
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Serve()
        {
            var listener = _listener;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e) when (e is InvalidDataException || e is System.Text.Json.JsonException)
                {
                    SendError(context.Response, 400, "invalidRequest", e.Message);
                }
                catch (Exception e)
                {
                    try
                    {
                        SendError(context.Response, 500, "generalException", e.Message);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var method = request.HttpMethod;
            Match match;

            if (path == "/token" && method == "POST")
            {
                IssueToken(request, response);
                return;
            }
            if ((match = UploadPath.Match(path)).Success && method == "PUT")
            {
                ReceiveChunk(match.Groups[1].Value, request, response);
                return;
            }

            var authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ", StringComparison.Ordinal) || !_tokens.ContainsKey(authorization.Substring(7)))
            {
                SendError(response, 401, "InvalidAuthenticationToken", "Access token is empty or was not issued by this server.");
                return;
            }

            if (path == "/me/drive/special/approot/children" && method == "GET")
                ListChildren(response);
            else if ((match = CreateSessionPath.Match(path)).Success && method == "POST")
                CreateSession(Uri.UnescapeDataString(match.Groups[1].Value), request, response);
            else if ((match = ContentPath.Match(path)).Success && method == "GET")
                Download(match.Groups[1].Value, response);
            else if ((match = ItemPath.Match(path)).Success && method == "DELETE")
                Delete(match.Groups[1].Value, response);
            else
                SendError(response, 400, "invalidRequest", $"{method} {path} is not served here.");
        }

        private void IssueToken(HttpListenerRequest request, HttpListenerResponse response)
        {
            var username = HttpUtility.ParseQueryString(ReadSmallBody(request))["username"];
            if (string.IsNullOrWhiteSpace(username))
            {
                SendError(response, 400, "invalid_request", "The form field username is missing.");
                return;
            }
            // Any non-blank username gets a token, kept in memory for the server's life with no
            // expiry. Graph accepts expiring tokens from the Microsoft identity platform instead.
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            _tokens[token] = username;
            SendJson(response, 200, new JsonObject { ["access_token"] = token, ["token_type"] = "Bearer" });
        }

        private void ListChildren(HttpListenerResponse response)
        {
            // Only files in the top folder are listed, all in one response. Folders, including
            // .uploads, are left out, and there is no @odata.nextLink paging. Graph lists folders
            // as children too and pages long listings.
            var files = new DirectoryInfo(_folder).GetFiles().OrderBy(x => x.Name, StringComparer.Ordinal);
            SendJson(response, 200, new JsonObject { ["value"] = new JsonArray(files.Select(x => (JsonNode)ItemJson(x)).ToArray()) });
        }

        private void CreateSession(string name, HttpListenerRequest request, HttpListenerResponse response)
        {
            var body = ReadSmallBody(request);
            var behavior = body.Length == 0 ? null : (string)JsonNode.Parse(body)?["item"]?["@microsoft.graph.conflictBehavior"];
            // Graph also takes fail and rename as conflict behaviours. Here they get a 400, and an
            // absent value acts like replace.
            if (behavior != null && behavior != "replace")
            {
                SendError(response, 400, "invalidRequest", $"conflictBehavior {behavior} is not served here.");
                return;
            }

            Directory.CreateDirectory(_uploads);
            var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            // The session lives only in memory, with no expiry, until its last byte arrives or
            // Stop clears it. Graph upload sessions expire on their own.
            var session = new Session { Name = name, TempPath = Path.Combine(_uploads, id) };
            File.WriteAllBytes(session.TempPath, Array.Empty<byte>());
            _sessions[id] = session;
            SendJson(response, 200, new JsonObject
            {
                ["uploadUrl"] = $"{BaseUrl}/upload/{id}",
                ["nextExpectedRanges"] = new JsonArray("0-"),
            });
        }

        private void ReceiveChunk(string id, HttpListenerRequest request, HttpListenerResponse response)
        {
            if (!_sessions.TryGetValue(id, out var session))
            {
                SendError(response, 404, "itemNotFound", "The upload session does not exist.");
                return;
            }
            var range = ContentRange.Match(request.Headers["Content-Range"] ?? "");
            if (!range.Success)
            {
                SendError(response, 400, "invalidRange", "A Content-Range of the form bytes a-b/total is required.");
                return;
            }
            var from = long.Parse(range.Groups[1].Value);
            var to = long.Parse(range.Groups[2].Value);
            var total = long.Parse(range.Groups[3].Value);
            var length = to - from + 1;
            if (from != session.Received)
            {
                SendError(response, 416, "invalidRange", $"The next expected range starts at {session.Received}.");
                return;
            }
            // A chunk of any length is taken if it starts where the last one ended. Graph requires
            // every fragment but the last to be a multiple of 320 KiB.
            if (length <= 0 || to >= total || request.ContentLength64 != length)
            {
                SendError(response, 400, "invalidRange", "The Content-Range does not fit this chunk.");
                return;
            }

            using (var file = new FileStream(session.TempPath, FileMode.Append, FileAccess.Write))
            {
                var buffer = new byte[81920];
                long copied = 0;
                int read;
                while (copied < length && (read = request.InputStream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - copied))) > 0)
                {
                    file.Write(buffer, 0, read);
                    copied += read;
                }
                if (copied != length)
                {
                    file.SetLength(session.Received);
                    SendError(response, 400, "invalidRange", "The body is shorter than its Content-Range.");
                    return;
                }
            }
            session.Received += length;

            if (session.Received < total)
            {
                SendJson(response, 202, new JsonObject { ["nextExpectedRanges"] = new JsonArray($"{session.Received}-") });
                return;
            }

            _sessions.TryRemove(id, out _);
            var target = Path.Combine(_folder, session.Name);
            var replaced = File.Exists(target);
            File.Move(session.TempPath, target, true);
            SendJson(response, replaced ? 200 : 201, ItemJson(new FileInfo(target)));
        }

        private void Download(string id, HttpListenerResponse response)
        {
            var file = FindFile(id);
            if (file == null)
            {
                SendError(response, 404, "itemNotFound", "The item does not exist.");
                return;
            }
            // The bytes are sent directly with a 200. Graph answers this request with a 302 to a
            // short-lived download address.
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = file.Length;
            using (var stream = file.OpenRead())
            {
                stream.CopyTo(response.OutputStream);
            }
            response.Close();
        }

        private void Delete(string id, HttpListenerResponse response)
        {
            var file = FindFile(id);
            if (file == null)
            {
                SendError(response, 404, "itemNotFound", "The item does not exist.");
                return;
            }
            file.Delete();
            response.StatusCode = 204;
            response.Close();
        }

        /// <summary>An item id is the hex form of the file's UTF-8 name, so it stays the same across restarts.</summary>
        private static string IdOf(string name)
        {
            return Convert.ToHexString(Encoding.UTF8.GetBytes(name));
        }

        private FileInfo FindFile(string id)
        {
            string name;
            try
            {
                name = Encoding.UTF8.GetString(Convert.FromHexString(id));
            }
            catch (FormatException)
            {
                return null;
            }
            var file = new FileInfo(Path.Combine(_folder, name));
            return file.Exists ? file : null;
        }

        private static JsonObject ItemJson(FileInfo file)
        {
            // Items carry only these fields and a fixed mimeType. Graph items add more, such as
            // eTag and parentReference, and give the file's real content type.
            return new JsonObject
            {
                ["id"] = IdOf(file.Name),
                ["name"] = file.Name,
                ["size"] = file.Length,
                ["createdDateTime"] = file.CreationTimeUtc.ToString("o"),
                ["lastModifiedDateTime"] = file.LastWriteTimeUtc.ToString("o"),
                ["file"] = new JsonObject { ["mimeType"] = "application/octet-stream" },
            };
        }

        private static string ReadSmallBody(HttpListenerRequest request)
        {
            if (request.ContentLength64 > MaxSmallBody)
                throw new InvalidDataException("The request body is too large.");
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var buffer = new char[MaxSmallBody + 1];
                var count = reader.ReadBlock(buffer, 0, buffer.Length);
                if (count > MaxSmallBody)
                    throw new InvalidDataException("The request body is too large.");
                return new string(buffer, 0, count);
            }
        }

        private static void SendError(HttpListenerResponse response, int status, string code, string message)
        {
            SendJson(response, status, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } });
        }

        private static void SendJson(HttpListenerResponse response, int status, JsonObject json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private sealed class Session
        {
            public string Name;
            public string TempPath;
            public long Received;
        }
    }
}
