// A stand-in for the Aliyun OSS SDK (Aliyun.OSS.dll, not on NuGet): only the members the built code calls,
// doing real HTTP requests in path style (endpoint/bucket/key), signed as OSS expects (HMAC-SHA1, STS token header).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Aliyun.OSS.Model;

namespace Aliyun.OSS
{
    /// <summary>Client of an OSS service.</summary>
    public class OssClient
    {
        private readonly Uri endpoint;
        private readonly string accessKeyId;
        private readonly string accessKeySecret;
        private readonly string securityToken;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
            if (string.IsNullOrEmpty(endpoint)) throw new ArgumentException("endpoint is empty", nameof(endpoint));
            if (!endpoint.Contains("://")) endpoint = "http://" + endpoint;
            this.endpoint = new Uri(endpoint.TrimEnd('/') + "/");
            this.accessKeyId = accessKeyId;
            this.accessKeySecret = accessKeySecret;
            this.securityToken = securityToken;
        }

        /// <summary>GET of a whole object.</summary>
        public OssObject GetObject(string bucketName, string key)
        {
            return GetObject(new GetObjectRequest(bucketName, key));
        }

        /// <summary>GET of an object, with an optional byte range.</summary>
        public OssObject GetObject(GetObjectRequest getObjectRequest)
        {
            if (getObjectRequest == null) throw new ArgumentNullException(nameof(getObjectRequest));
            var request = CreateRequest("GET", getObjectRequest.BucketName, getObjectRequest.Key);
            if (getObjectRequest.Range != null)
                request.AddRange(getObjectRequest.Range[0], getObjectRequest.Range[1]);
            // Errors such as 403 or 404 come out of GetResponse as a WebException here, whereas
            // the SDK throws an OssException that carries the OSS error code.
            var response = (HttpWebResponse)request.GetResponse();
            return new OssObject(getObjectRequest.BucketName, getObjectRequest.Key, response);
        }

        /// <summary>HEAD of an object.</summary>
        public ObjectMetadata GetObjectMetadata(string bucketName, string key)
        {
            var request = CreateRequest("HEAD", bucketName, key);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return new ObjectMetadata(response);
            }
        }

        private HttpWebRequest CreateRequest(string method, string bucketName, string key)
        {
            // Only empty names are rejected here, whereas the SDK also checks the bucket name
            // against the OSS naming rules and throws an ArgumentException for a malformed one.
            if (string.IsNullOrEmpty(bucketName)) throw new ArgumentException("bucketName is empty", nameof(bucketName));
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("key is empty", nameof(key));
            string resource = "/" + bucketName + "/" + key;
            var uri = new Uri(endpoint, bucketName + "/" + EscapeKey(key));
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.ServicePoint.ConnectionLimit = 512; // as many connections a host as the SDK allows
            request.Date = DateTime.UtcNow;
            string canonicalHeaders = "";
            if (!string.IsNullOrEmpty(securityToken))
            {
                request.Headers["x-oss-security-token"] = securityToken;
                canonicalHeaders = "x-oss-security-token:" + securityToken + "\n";
            }
            if (!string.IsNullOrEmpty(accessKeyId) && accessKeySecret != null)
            {
                string toSign = method + "\n\n\n" + request.Headers[HttpRequestHeader.Date] + "\n" + canonicalHeaders + resource;
                using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(accessKeySecret)))
                {
                    string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign)));
                    request.Headers[HttpRequestHeader.Authorization] = "OSS " + accessKeyId + ":" + signature;
                }
            }
            return request;
        }

        private static string EscapeKey(string key)
        {
            var parts = key.Split('/');
            for (int i = 0; i < parts.Length; i++) parts[i] = Uri.EscapeDataString(parts[i]);
            return string.Join("/", parts);
        }
    }

    /// <summary>Request of an object, optionally a byte range of it.</summary>
    public class GetObjectRequest
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        /// <summary>First and last byte (inclusive), or null for the whole object.</summary>
        public long[] Range { get; private set; }

        public GetObjectRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public void SetRange(long start, long end)
        {
            Range = new[] { start, end };
        }
    }

    /// <summary>Metadata of an object, from the response headers.</summary>
    public class ObjectMetadata
    {
        public long ContentLength { get; set; }
        public string ContentMd5 { get; set; }
        public string Crc64 { get; set; }
        public string ContentType { get; set; }
        public string ETag { get; set; }

        public ObjectMetadata() { }

        /// <summary>
        /// Only these five headers are read, whereas the SDK's metadata also keeps the user
        /// metadata (x-oss-meta-*) and the other HTTP headers, which are dropped here.
        /// </summary>
        internal ObjectMetadata(HttpWebResponse response)
        {
            long length;
            ContentLength = long.TryParse(response.Headers[HttpResponseHeader.ContentLength], out length) ? length : response.ContentLength;
            ContentMd5 = response.Headers["Content-MD5"];
            Crc64 = response.Headers["x-oss-hash-crc64ecma"];
            ContentType = response.ContentType;
            ETag = response.Headers[HttpResponseHeader.ETag];
        }
    }

    /// <summary>An object read from OSS: its metadata and its content stream.</summary>
    public class OssObject : GenericResult, IDisposable
    {
        private readonly HttpWebResponse response;

        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public ObjectMetadata Metadata { get; private set; }
        public Stream Content { get; private set; }

        internal OssObject(string bucketName, string key, HttpWebResponse response)
        {
            this.response = response;
            BucketName = bucketName;
            Key = key;
            Metadata = new ObjectMetadata(response);
            HttpStatusCode = response.StatusCode;
            ContentLength = Metadata.ContentLength;
            Content = response.GetResponseStream();
        }

        public void Dispose()
        {
            Content?.Dispose();
            response.Dispose();
        }
    }
}

namespace Aliyun.OSS.Model
{
    /// <summary>Common part of the results.</summary>
    public class GenericResult
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public long ContentLength { get; set; }
    }
}
