using System.IO.Compression;

namespace Alrano.AutoUpdater.Class
{
    /// <summary>
    /// 压缩包辅助类
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 解压文件 覆盖已有文件
        /// </summary>
        /// <param name="zipPath">压缩包位置</param>
        /// <param name="targetPath">解压路径</param>
        public static void UnZip(string zipPath, string targetPath)
        {
            // The true argument overwrites files already in the target, so reruns succeed.
            ZipFile.ExtractToDirectory(zipPath, targetPath, true);
        }
    }
}
