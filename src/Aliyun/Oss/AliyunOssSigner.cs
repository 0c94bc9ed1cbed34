/*
 * Builds OSS credentials from configuration values. GetBucket chooses a bucket name.
 * BuildPolicyToken produces a base64 JSON post policy with its HMAC-SHA1 signature, and
 * BuildDownUrl produces a time-limited GET link. Both share Sign, which is keyed with
 * Oss:AccessKeySecret, and GetHost, which joins the bucket and Oss:Endpoint into a virtual-hosted
 * https address. Callers pass a bucket from GetBucket into the other two methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Saas.Aliyun.Oss.Dtos;
using Volo.Abp.DependencyInjection;

namespace Saas.Aliyun.Oss
{
    /// <summary>
    /// Signs OSS upload policies and download URLs with the key pair of configuration Oss; nothing contacts OSS.
    /// </summary>
    public class AliyunOssSigner : ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public AliyunOssSigner(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string GetBucket(int ossBucketType)
        {
            // Any positive type selects Oss:PublicBucket, while zero and negative values select
            // Oss:PrivateBucket. For example, 1 gives the public bucket and 0 the private one. A
            // missing key yields null.
            return _configuration[ossBucketType > 0 ? "Oss:PublicBucket" : "Oss:PrivateBucket"];
        }

        /// <summary>
        /// A post policy for exactly this key and at most maxSize bytes, valid until expireDate.
        /// </summary>
        public PolicyTokenDto BuildPolicyToken(string bucket, string key, long maxSize, DateTime expireDate)
        {
            // The expiration is converted to UTC and written with milliseconds; a DateTime of Kind
            // Unspecified is treated as local by ToUniversalTime. The conditions pin the bucket,
            // require the exact key, and allow a size from 0 to maxSize bytes.
            var policy = JsonSerializer.Serialize(new
            {
                expiration = expireDate.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
                conditions = new object[]
                {
                    new Dictionary<string, string> { { "bucket", bucket } },
                    new object[] { "eq", "$key", key },
                    new object[] { "content-length-range", 0, maxSize }
                }
            });
            // The signature covers the base64 text, not the raw JSON, so a client must submit
            // Policy exactly as returned.
            var policyBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(policy));
            return new PolicyTokenDto
            {
                AccessKeyId = _configuration["Oss:AccessKeyId"],
                Policy = policyBase64,
                Signature = Sign(policyBase64),
                Host = GetHost(bucket),
                Key = key,
                Expire = expireDate
            };
        }

        /// <summary>
        /// A GET URL carrying OSS's query-string signature, valid until expireDate.
        /// </summary>
        public string BuildDownUrl(string bucket, string key, DateTime expireDate)
        {
            // new DateTimeOffset applies the local offset to Local and Unspecified kinds and a
            // zero offset to Utc. The result is Unix seconds.
            var expires = new DateTimeOffset(expireDate).ToUnixTimeSeconds();
            // The string to sign is the verb, empty Content-MD5 and Content-Type, the expiry, and
            // then the unescaped resource. For example, key "a b/c.txt" is signed as "/bucket/a
            // b/c.txt" but requested as path "a%20b/c.txt".
            var signature = Sign($"GET\n\n\n{expires}\n/{bucket}/{key}");
            var path = string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
            // The base64 signature can contain +, / and =, so it is escaped for the query string.
            return $"{GetHost(bucket)}/{path}?OSSAccessKeyId={Uri.EscapeDataString(_configuration["Oss:AccessKeyId"])}&Expires={expires}&Signature={Uri.EscapeDataString(signature)}";
        }

        private string GetHost(string bucket)
        {
            return $"https://{bucket}.{_configuration["Oss:Endpoint"]}";
        }

        private string Sign(string content)
        {
            // A null secret makes Encoding.GetBytes throw ArgumentNullException.
            using var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(_configuration["Oss:AccessKeySecret"]));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(content)));
        }
    }
}
