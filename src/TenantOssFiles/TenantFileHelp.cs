namespace Weltenex.Saas.TenantOssFiles
{
    public static class TenantFileHelp
    {
        /// <summary>
        /// The full path of a name in a folder; "/" is the root.
        /// </summary>
        public static string FullPath(string floderPath, string fileName)
        {
            return floderPath.TrimEnd('/') + "/" + fileName;
        }
    }
}
