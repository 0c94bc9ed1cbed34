/*
 * Exercises tenant file storage. It covers folder creation, upload tokens made of a policy and
 * signature, signed download URLs, public-bucket URLs and batch deletion. Each signature is
 * recomputed here with HMAC-SHA1 over the configured secret and compared with the one the service
 * returns. Rows are counted directly in the tenant and host SQLite databases to show that file
 * metadata is kept per tenant. The second test lists refused cases: an unknown parent folder, a
 * name already taken in a folder, and signed URLs for a folder or an unknown id.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Weltenex.Saas.Dtos;
using Weltenex.Saas.TenantManagement;
using Weltenex.Saas.TenantOssFiles;
using Volo.Abp;
using Xunit;

namespace Weltenex.Saas.Tests
{
    public class TenantOssFileTests : SaasTestBase
    {
        private static readonly IConfiguration Configuration = Get<IConfiguration>();

        /// <summary>
        /// Base64 of HMAC-SHA1 keyed by the UTF-8 bytes of Oss:AccessKeySecret; it serves both the
        /// upload policy and the download string to sign.
        /// </summary>
        private static string Sign(string content) =>
            Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes(Configuration["Oss:AccessKeySecret"]), Encoding.UTF8.GetBytes(content)));

        /// <summary>
        /// Counts TenantOssFiles rows in whichever database the connection string names.
        /// </summary>
        private static long CountFiles(string connectionString) => new SqliteConnection(connectionString).ExecuteScalar<long>("SELECT COUNT(*) FROM TenantOssFiles");

        [Fact]
        public async Task Tenant_files_get_folders_an_upload_token_a_download_url_and_are_batch_deleted()
        {
            var tenantId = (await NewTenantAsync()).Id;
            var tenantDb = await Get<IWeltenexTenantAppService>().GetDefaultConnectionStringAsync(tenantId);
            using var tenant = InTenant(tenantId);
            var service = Get<ITenantOssFileAppService>();
            var host = $"https://{Configuration["Oss:PrivateBucket"]}.{Configuration["Oss:Endpoint"]}";

            var folder = await service.CreateDirAsync(new CreateDirDto { FloderPath = "/", FileName = "docs" });
            // Creating the same folder again is expected to return the existing one instead of a
            // duplicate.
            Assert.Equal(folder.Id, (await service.CreateDirAsync(new CreateDirDto { FloderPath = "/", FileName = "docs" })).Id);

            var token = await service.UpLoadFileAsync(new UploadFileDto { FloderPath = "/docs", FileName = "a.pdf", FileSize = 2048, PolicyExpireDate = DateTime.Now.AddMinutes(5) });
            // The object key is prefixed with the tenant id, and a private upload has no public
            // read URL.
            Assert.Equal((Sign(token.Policy), $"{tenantId}/docs/a.pdf", host, null), (token.Signature, token.Key, token.Host, token.PublicReadUrl));
            // The policy is Base64 JSON; its conditions must pin the exact key and cap the length
            // at the declared FileSize, here 0 to 2048.
            Assert.Contains($"[\"eq\",\"$key\",\"{token.Key}\"],[\"content-length-range\",0,2048]", Encoding.UTF8.GetString(Convert.FromBase64String(token.Policy)));
            // Two rows are expected, the docs folder and a.pdf, both in the tenant's database and
            // none in host.db.
            Assert.Equal(2, CountFiles(tenantDb));
            Assert.Equal(0, CountFiles($"Data Source={DbFolder}/host.db"));

            var url = (await service.GetSignatureUrlAsync(new KeyDto<Guid> { Id = token.Id })).SignatureUr;
            // The regex captures the Expires value and the URL-encoded signature so both can be
            // checked.
            var query = Regex.Match(url, $@"^{Regex.Escape(host)}/{tenantId}/docs/a\.pdf\?OSSAccessKeyId=PLACEHOLDER-KEY-ID&Expires=(\d+)&Signature=(.+)$");
            // The string to sign is GET, two empty lines, the Expires value, then /bucket/key; the
            // captured signature is unescaped before comparing.
            Assert.Equal(Sign($"GET\n\n\n{query.Groups[1].Value}\n/{Configuration["Oss:PrivateBucket"]}/{token.Key}"), Uri.UnescapeDataString(query.Groups[2].Value));

            // PartitionType 1 puts the file in the public bucket, whose URL carries no signature.
            var shared = await service.UpLoadFileAsync(new UploadFileDto { FloderPath = "/", FileName = "logo.png", FileSize = 10, PartitionType = 1 });
            Assert.Equal($"https://{Configuration["Oss:PublicBucket"]}.{Configuration["Oss:Endpoint"]}/{tenantId}/logo.png", shared.PublicReadUrl);

            // Deleting the folder and both files in one call must leave the tenant's table empty.
            await service.BatchDeleteAsync(new ListKeyDto<Guid> { Ids = { folder.Id, token.Id, shared.Id } });
            Assert.Equal(0, CountFiles(tenantDb));
        }

        [Fact]
        public async Task Unknown_folders_taken_names_and_downloads_of_folders_or_unknown_ids_are_refused()
        {
            using var tenant = InTenant((await NewTenantAsync()).Id);
            var service = Get<ITenantOssFileAppService>();
            var folder = await service.CreateDirAsync(new CreateDirDto { FloderPath = "/", FileName = "docs" });
            await service.UpLoadFileAsync(new UploadFileDto { FloderPath = "/docs", FileName = "a.pdf", FileSize = 1 });

            // The folder /missing was never created, so uploading into it is refused.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.UpLoadFileAsync(new UploadFileDto { FloderPath = "/missing", FileName = "b.pdf" }));
            // a.pdf already exists in /docs, so the same name is refused for another file and also
            // for a new folder.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.UpLoadFileAsync(new UploadFileDto { FloderPath = "/docs", FileName = "a.pdf" }));
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.CreateDirAsync(new CreateDirDto { FloderPath = "/docs", FileName = "a.pdf" }));
            // Signed URLs are refused for a folder and for an id with no row.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.GetSignatureUrlAsync(new KeyDto<Guid> { Id = folder.Id }));
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.GetSignatureUrlAsync(new KeyDto<Guid> { Id = Guid.NewGuid() }));
        }
    }
}
