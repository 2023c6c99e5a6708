/*
 * Fetches an update descriptor, downloads a zip package, unpacks it and copies its contents over a
 * directory. GetConfigInfo opens the URL as a stream and hands it to
 * XmlHelper.Instance.ReadVersionConfig to build an UpdateInfo. DownloadZip and UnZip share the
 * fixed file name temp.zip, so the zip must be downloaded into the directory that UnZip later
 * receives as sourcePath. The public methods catch errors from their network and file work and
 * report failure through their return value (false, a null UpdateInfo, or 0) instead of throwing.
 */
using Alrano.AutoUpdater.Model;
using System;
using System.IO;
using System.Net;
using System.Windows.Controls;

namespace Alrano.AutoUpdater.Class
{
    /// <summary>
    /// 下载辅助类
    /// </summary>
    public class DownloadHelper
    {
        /// <summary>
        /// 方法 获取Xml数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Tuple<bool, UpdateInfo> GetConfigInfo(string url)
        {
            try
            {
                // A null or empty URL returns (false, null) before any network call, so callers
                // must check Item1 before reading Item2.
                if (string.IsNullOrEmpty(url))
                {
                    return new Tuple<bool, UpdateInfo>(false, null);

                }
                WebClient wc = new WebClient();
                // WebClient.OpenRead also accepts a local file URI, so the absolute path built
                // from the app's base directory can be read here as well as a remote address.
                Stream stream = wc.OpenRead(new Uri(url));
                // A parse failure, such as a missing element that ReadVersionConfig expects, is
                // caught below and becomes (false, null).
                UpdateInfo configInfo = XmlHelper.Instance.ReadVersionConfig(stream);
                stream.Close();
                return new Tuple<bool, UpdateInfo>(true, configInfo);

            }
            catch (Exception e)
            {
                return new Tuple<bool, UpdateInfo>(false, null);
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="sourcePath">压缩包位置(压缩位置)</param>
        /// <param name="targetPath">解压路径</param>
        /// <returns></returns>
#pragma warning disable CA1416 // 验证平台兼容性
        public static bool UnZip(string sourcePath, string targetPath, ProgressBar pBar)
#pragma warning restore CA1416 // 验证平台兼容性
        {
            try
            {
                // The archive is expected as temp.zip inside sourcePath, the name DownloadZip
                // writes, and it is unpacked into a temp folder under targetPath.
                string zipPath = Path.Combine(sourcePath, "temp.zip");
                string tempDir = Path.Combine(targetPath, "temp");

                ZipHelper.UnZip(zipPath, tempDir);

                // If the archive wraps everything in a top-level Alrano folder, copying starts
                // inside that folder so its files land directly in sourcePath rather than one
                // level deeper.
                if (Directory.Exists(Path.Combine(tempDir, "Alrano")))
                {
                    tempDir = Path.Combine(tempDir, "Alrano");
                }

                // Existing files in sourcePath are overwritten. The zip and the temp folder are
                // deleted only after the copy succeeds, so a failed copy leaves both in place and
                // returns false.
                CopyDirectory(tempDir, sourcePath);
                File.Delete(zipPath);
                // The temp path is rebuilt here because tempDir may now point at the nested
                // folder, and deleting that would leave the outer temp folder behind.
                Directory.Delete(Path.Combine(targetPath, "temp"), true);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="zipUrl">压缩包下载路径（网络地址）</param>
        /// <param name="targetDirPath">存放路径</param>
        /// <returns>true:成功，false:失败</returns>
        public static bool DownloadZip(string zipUrl, string targetDirPath)
        {
            string zipPath = Path.Combine(targetDirPath, "temp.zip");
            // A missing target directory returns false without creating it.
            if (!Directory.Exists(targetDirPath))
            {//判断下载路径是否存在
                return false;
            }

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(new Uri(zipUrl), zipPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// 下载Xml配置文件
        /// </summary>
        /// <param name="url">文件下载地址</param>
        /// <param name="targetPath">文件存放路径</param>
        /// <returns></returns>
        public static bool DownLoadXMLConfig(string url, string targetPath)
        {
            try
            {

                // The descriptor is always saved as VersionConfig.xml in targetPath, the file the
                // update window reads back on its next check.
                string filePath = Path.Combine(targetPath, "VersionConfig.xml");
                WebClient client = new WebClient();
                client.DownloadFile(new Uri(url), filePath);
                return true;
            }
            catch (Exception ex)
            {

                return false;
            }
        }

        /// <summary>
        /// 下载文件大小
        /// </summary>
        /// <param name="zipUrl">网络地址</param>
        /// <returns></returns>
        public static double GetZipTotalSize(string zipUrl)
        {
            try
            {
                var client = new WebClient();
                // The size is found by fetching the whole resource into memory and counting its
                // bytes, so the result is in bytes; any failure yields 0.
                var byteData = client.DownloadData(new Uri(zipUrl));
                return byteData.Length;
            }
            catch (Exception ex)
            {
                return 0;
            }

        }

        #region 私有方法
        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="sourcePath">源文件夹路径</param>
        /// <param name="targetPath">目标文件夹路径</param>
        private static void CopyDirectory(string sourcePath, string targetPath)
        {
            // Creates the target on demand, copies the top-level files with overwrite, then
            // recurses into each subdirectory so the whole tree is mirrored; errors propagate to
            // the caller.
            try
            {
                if (!Directory.Exists(targetPath))
                {
                    Directory.CreateDirectory(targetPath);
                }
                //获取所有文件夹中所有文件
                string[] fileList = Directory.GetFiles(sourcePath);
                foreach (var file in fileList)
                {
                    try
                    {
                        // Paths are joined with a backslash, so this layout assumes Windows
                        // separators.
                        string strNewPath = targetPath + "\\" + Path.GetFileName(file);
                        File.Copy(file, strNewPath, true);
                    }
                    catch (Exception e) { throw; }
                }
                //获取文件夹下所有子目录
                string[] childDir = Directory.GetDirectories(sourcePath);
                //循环查找子目录下的文件
                foreach (string childPath in childDir)
                {
                    // Each child keeps its name under targetPath: sourcePath\bin\x.dll ends up as
                    // targetPath\bin\x.dll.
                    CopyDirectory(childPath, targetPath + "\\" + Path.GetFileName(childPath));
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion


    }
}
