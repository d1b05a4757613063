// Stand-in for the Aliyun OSS SDK (Aliyun.OSS), which is not served here: only the members the framework calls
// (src/FileEx/AllevikFile/AliyunOssClient.cs). Objects are kept as files in a local folder per endpoint and bucket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public interface IOss
    {
        PutObjectResult PutObject(string bucketName, string key, Stream content);
        PutObjectResult PutObject(string bucketName, string key, string fileToUpload);
        void GetObject(GetObjectRequest getObjectRequest, Stream output);
        void DeleteObject(string bucketName, string key);
        bool DoesObjectExist(string bucketName, string key);
        ObjectListing ListObjects(ListObjectsRequest listObjectsRequest);
    }

    /// <summary>
    /// Endpoint folder: an absolute path or file:// endpoint as given, else BaseDirectory/oss/host.
    /// Bucket = sub folder, key = path relative to it.
    /// </summary>
    public class OssClient : IOss
    {
        private readonly string root;
        private readonly string accessKeyId;

        /// <summary>
        /// accessKeySecret is ignored and nothing goes over the network: objects become files under
        /// a local folder, whereas the Aliyun SDK signs requests with the key pair and calls the
        /// OSS service.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            this.accessKeyId = accessKeyId;
            Uri uri;
            if (endpoint.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                root = new Uri(endpoint).LocalPath;
            else if (Path.IsPathRooted(endpoint))
                root = endpoint;
            else
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oss",
                    Uri.TryCreate(endpoint.Contains("://") ? endpoint : "http://" + endpoint, UriKind.Absolute, out uri) ? uri.Host : endpoint);
        }

        private string bucketPath(string bucketName)
        {
            return Path.Combine(root, bucketName ?? "");
        }

        private string objectPath(string bucketName, string key)
        {
            return Path.Combine(bucketPath(bucketName), key);
        }

        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            string path = objectPath(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var fs = File.Create(path))
            {
                content.CopyTo(fs);
            }
            // The status is fixed at OK here; the SDK reports the status the service returned.
            return new PutObjectResult() { HttpStatusCode = HttpStatusCode.OK };
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            using (var fs = File.OpenRead(fileToUpload))
            {
                return PutObject(bucketName, key, fs);
            }
        }

        public void GetObject(GetObjectRequest getObjectRequest, Stream output)
        {
            string path = objectPath(getObjectRequest.BucketName, getObjectRequest.Key);
            if (!File.Exists(path))
                throw new OssException("NoSuchKey");
            using (var fs = File.OpenRead(path))
            {
                fs.CopyTo(output);
            }
        }

        /// <summary>
        /// A missing key is no error.
        /// </summary>
        public void DeleteObject(string bucketName, string key)
        {
            string path = objectPath(bucketName, key);
            if (File.Exists(path))
                File.Delete(path);
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            return File.Exists(objectPath(bucketName, key));
        }

        /// <summary>
        /// Keys starting with Prefix, in ordinal order, at most MaxKeys.
        /// </summary>
        public ObjectListing ListObjects(ListObjectsRequest listObjectsRequest)
        {
            string dir = bucketPath(listObjectsRequest.BucketName);
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : new string[0];
            // Owner.DisplayName is filled with the access key id here, not with the owner name the
            // service returns.
            var summaries = files
                .Select(f => new { Path = f, Key = Path.GetRelativePath(dir, f).Replace(Path.DirectorySeparatorChar, '/') })
                .Where(f => f.Key.StartsWith(listObjectsRequest.Prefix ?? "", StringComparison.Ordinal))
                .Where(f => listObjectsRequest.Marker == null || string.CompareOrdinal(f.Key, listObjectsRequest.Marker) > 0)
                .OrderBy(f => f.Key, StringComparer.Ordinal)
                .Take(listObjectsRequest.MaxKeys + 1)
                .Select(f => new OssObjectSummary()
                {
                    Key = f.Key,
                    Owner = new Owner() { DisplayName = accessKeyId },
                    LastModified = File.GetLastWriteTime(f.Path)
                })
                .ToList();
            // One key past MaxKeys tells that more follow; the page ends at MaxKeys and its last
            // key is the marker of the next.
            bool isTruncated = summaries.Count > listObjectsRequest.MaxKeys;
            if (isTruncated)
                summaries.RemoveAt(summaries.Count - 1);
            return new ObjectListing()
            {
                ObjectSummaries = summaries,
                IsTruncated = isTruncated,
                NextMarker = isTruncated ? summaries[summaries.Count - 1].Key : null
            };
        }
    }

    public class PutObjectResult
    {
        public HttpStatusCode HttpStatusCode { get; set; }
    }

    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; set; }
        public string Key { get; set; }
    }

    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName)
        {
            BucketName = bucketName;
        }

        public string BucketName { get; set; }
        public string Prefix { get; set; }
        /// <summary>
        /// 100 unless set.
        /// </summary>
        public int MaxKeys { get; set; } = 100;
        /// <summary>
        /// Only keys after this one are listed.
        /// </summary>
        public string Marker { get; set; }
    }

    public class ObjectListing
    {
        public IEnumerable<OssObjectSummary> ObjectSummaries { get; set; }
        public bool IsTruncated { get; set; }
        public string NextMarker { get; set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; set; }
        public Owner Owner { get; set; }
        public DateTime LastModified { get; set; }
    }

    public class Owner
    {
        public string DisplayName { get; set; }
    }
}
