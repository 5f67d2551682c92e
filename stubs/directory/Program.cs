// Stand-in for the HTP3 directory and block storage servers, which can't be had here.
// A small HTTP server on localhost that keeps its state in memory: it registers collections
// (new ids, an expiration, a Receipt), hands out upload credentials for the blocks storage does
// not hold yet (a policy signed with this server's own key), stores multipart block uploads whose
// policy, signature and SHA-256 check out, records and returns peer endpoints per collection, and
// serves a collection's page with a link to its .htp3 file.
// Start: mono bin/directory.exe [port]   (port 8780 when none is given)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using htp3.model;
using htp3.slinger;
using htp3.util;

namespace directory
{
    class Program
    {
        static readonly Dictionary<string, Receipt> receipts = new Dictionary<string, Receipt>();
        static readonly Dictionary<string, Collection> collections = new Dictionary<string, Collection>();
        static readonly Dictionary<string, byte[]> storage = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, List<string>> endpoints = new Dictionary<string, List<string>>();
        static readonly byte[] signingKey = NewId(32);
        static string prefix;

        static void Main(string[] args)
        {
            prefix = string.Format("http://localhost:{0}/", args.Length > 0 ? args[0] : "8780");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("directory: listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                byte[] body;
                try
                {
                    lock (receipts)
                        body = Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    status = e is KeyNotFoundException ? 404 : e is UnauthorizedAccessException ? 403 : 400;
                    body = Encoding.UTF8.GetBytes(e.Message);
                }
                context.Response.StatusCode = body == null ? 404 : status;
                body = body ?? new byte[0];
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static byte[] Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            byte[] input;
            using (MemoryStream stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                input = stream.ToArray();
            }
            string collectionHex = request.QueryString["collection"];
            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "POST /register":
                    return Serializer.SerializeObject(Register((Collection)Serializer.DeserializeObject(input, typeof(Collection))));
                case "GET /credentials":
                    return Serializer.SerializeObject(Credentials(request.QueryString["registration"]));
                case "POST /storage":
                    Store(request.ContentType, input);
                    return new byte[0];
                case "POST /endpoints":
                    List<string> peers = Peers(collectionHex);
                    string endpoint = request.RemoteEndPoint.Address + ":" + int.Parse(request.QueryString["port"]);
                    if (!peers.Contains(endpoint)) peers.Add(endpoint);
                    return new byte[0];
                case "GET /endpoints":
                    return Serializer.SerializeObject(Peers(collectionHex).ToArray());
                case "GET /admin":
                    Collection collection = collections[collectionHex];
                    if (!ArrayUtility.Compare(receipts[request.QueryString["registration"]].CollectionId, collection.Id))
                        throw new UnauthorizedAccessException("Wrong registration");
                    response.ContentType = "text/html";
                    string name = HttpUtility.HtmlEncode(collection.Name);
                    return Encoding.UTF8.GetBytes(string.Format(
                        "<html><body><h1>{0}</h1><p>Expires {1:u}</p><a href=\"/htp3?collection={2}\">{0}.htp3</a></body></html>",
                        name, collection.Expiration.ToUniversalTime(), collectionHex));
                case "GET /htp3":
                    byte[] file = Serializer.SerializeObject(collections[collectionHex]);
                    response.ContentType = "application/octet-stream";
                    response.AddHeader("Content-Disposition", "attachment; filename=\"" + collections[collectionHex].Name + ".htp3\"");
                    return file;
            }
            return null;
        }

        static byte[] NewId(int length)
        {
            byte[] id = new byte[length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(id);
            return id;
        }

        static Receipt Register(Collection collection)
        {
            Receipt receipt = new Receipt();
            receipt.CollectionId = NewId(16);
            receipt.RegistrationId = NewId(16);
            receipt.Expiration = DateTime.UtcNow.AddDays(7);
            collection.Id = receipt.CollectionId;
            collection.Expiration = receipt.Expiration;
            receipts[ByteEncoding.BytesToHex(receipt.RegistrationId)] = receipt;
            collections[ByteEncoding.BytesToHex(collection.Id)] = collection;
            return receipt;
        }

        static List<string> Peers(string collectionHex)
        {
            if (!collections.ContainsKey(collectionHex)) throw new KeyNotFoundException("No such collection");
            if (!endpoints.ContainsKey(collectionHex)) endpoints[collectionHex] = new List<string>();
            return endpoints[collectionHex];
        }

        static string Sign(string policy)
        {
            using (HMACSHA256 hmac = new HMACSHA256(signingKey))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(policy)));
        }

        static StorageCredentials Credentials(string registrationHex)
        {
            Collection collection = collections[ByteEncoding.BytesToHex(receipts[registrationHex].CollectionId)];
            StorageCredentials credentials = new StorageCredentials();
            List<StorageCredential> needed = new List<StorageCredential>();
            HashSet<string> seen = new HashSet<string>();
            foreach (htp3.model.File file in collection.Files)
                foreach (Block block in file.Block.Blocks ?? new[] { file.Block })
                {
                    string key = ByteEncoding.BytesToHex(block.Id);
                    if (!seen.Add(key)) continue;
                    if (storage.ContainsKey(key))
                    {
                        credentials.BytesUploaded += block.Length;
                        continue;
                    }
                    StorageCredential credential = new StorageCredential();
                    credential.BlockId = block.Id;
                    credential.AwsPostUrl = prefix + "storage";
                    credential.AwsUploadKey = key;
                    credential.AwsAccessKeyId = "directory";
                    // The policy here is only the block key and an expiry in ticks, base64-encoded
                    // and signed with HMAC-SHA256 under this server's key. An Amazon S3 POST
                    // policy is a base64 JSON document holding an expiration and conditions.
                    credential.AwsPolicy = Convert.ToBase64String(Encoding.UTF8.GetBytes(
                        key + " " + DateTime.UtcNow.AddHours(1).Ticks));
                    credential.AwsSignature = Sign(credential.AwsPolicy);
                    needed.Add(credential);
                }
            credentials.Credentials = needed.ToArray();
            return credentials;
        }

        static void Store(string contentType, byte[] body)
        {
            Dictionary<string, byte[]> form = ParseMultipart(contentType, body);
            string policy = Encoding.UTF8.GetString(form["Policy"]);
            string key = Encoding.UTF8.GetString(form["key"]);
            string[] terms = Encoding.UTF8.GetString(Convert.FromBase64String(policy)).Split(' ');
            if (Sign(policy) != Encoding.UTF8.GetString(form["Signature"]) || terms[0] != key
                || new DateTime(long.Parse(terms[1]), DateTimeKind.Utc) < DateTime.UtcNow)
                throw new UnauthorizedAccessException("Policy refused");
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
                hash = sha.ComputeHash(form["file"]);
            // This store refuses a block whose SHA-256 hex differs from its key. Amazon S3 makes
            // no such check on a POST upload.
            if (ByteEncoding.BytesToHex(hash) != key)
                throw new UnauthorizedAccessException("Data does not match its key");
            storage[key] = form["file"];
        }

        //! the parts of a multipart/form-data body, by name
        static Dictionary<string, byte[]> ParseMultipart(string contentType, byte[] body)
        {
            byte[] boundary = Encoding.ASCII.GetBytes("\r\n--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"'));
            Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>();
            // A leading CRLF lets the first boundary be found like the others.
            byte[] data = new byte[body.Length + 2];
            data[0] = (byte)'\r';
            data[1] = (byte)'\n';
            Buffer.BlockCopy(body, 0, data, 2, body.Length);
            int start = IndexOf(data, boundary, 0);
            while (start >= 0)
            {
                int headersStart = start + boundary.Length + 2;
                int next = IndexOf(data, boundary, headersStart);
                int headersEnd = IndexOf(data, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
                if (next < 0 || headersEnd < 0 || headersEnd > next) break;
                string headers = Encoding.UTF8.GetString(data, headersStart, headersEnd - headersStart);
                int nameStart = headers.IndexOf("name=\"") + 6;
                string name = headers.Substring(nameStart, headers.IndexOf('"', nameStart) - nameStart);
                byte[] content = new byte[next - headersEnd - 4];
                Buffer.BlockCopy(data, headersEnd + 4, content, 0, content.Length);
                parts[name] = content;
                start = next;
            }
            return parts;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
