using System;

namespace Saas.Aliyun.Oss.Dtos
{
    /// <summary>
    /// What a client needs to post one object to OSS itself.
    /// </summary>
    public class PolicyTokenDto
    {
        public string AccessKeyId { get; set; }

        /// <summary>
        /// The base64 policy JSON.
        /// </summary>
        public string Policy { get; set; }

        public string Signature { get; set; }

        public string Host { get; set; }

        public string Key { get; set; }

        public DateTime Expire { get; set; }
    }
}
