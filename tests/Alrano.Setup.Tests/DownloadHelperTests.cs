/*
 * Tests the download helper's public methods and the zip helper against a loopback HTTP server.
 * Each test runs on a fresh instance. The constructor writes a version config into a new temp
 * folder and serves it with a random byte blob under "Setup/" paths. Dispose then stops the server
 * and deletes the folder. The last test reaches the private copy step through reflection.
 */
using Alrano.AutoUpdater.Class;
using Alrano.AutoUpdater.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace Alrano.AutoUpdater.Tests
{
    public class DownloadHelperTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly byte[] zipBytes = new byte[5000];
        private readonly LocalServer server;

        public DownloadHelperTests()
        {
            // The fixed seed 7 gives the same bytes on every run, so any failure can be
            // reproduced.
            new Random(7).NextBytes(zipBytes);
            string configPath = Path.Combine(dir, "VersionConfig.xml");
            // The sample's download URL has no port and is never fetched. The tests request the
            // zip through server.BaseUrl instead.
            XmlHelper.Instance.SaveToXml(configPath, new List<UpdateInfo>() { XmlHelperTests.Sample("http://127.0.0.1/Alrano.zip") });
            // The keys carry no leading slash because LocalServer trims it from the request path
            // before the lookup.
            server = new LocalServer(new Dictionary<string, byte[]>()
            {
                { "Setup/Alrano.zip", zipBytes },
                { "Setup/VersionConfig.xml", File.ReadAllBytes(configPath) }
            });
        }

        public void Dispose()
        {
            server.Dispose();
            // The recursive delete also removes whatever each test wrote under the folder, such as
            // app, temp and temp.zip.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void GetConfigInfoReadsLocalPathAndUrl()
        {
            // The same method is expected to accept both a file path and an http URL and give
            // (true, info) for each.
            Tuple<bool, UpdateInfo> local = DownloadHelper.GetConfigInfo(Path.Combine(dir, "VersionConfig.xml"));
            Tuple<bool, UpdateInfo> remote = DownloadHelper.GetConfigInfo(server.BaseUrl + "Setup/VersionConfig.xml");

            Assert.True(local.Item1);
            Assert.Equal("2.5", local.Item2.Version);
            Assert.True(remote.Item1);
            Assert.Equal("Alrano", remote.Item2.SoftName);
        }

        [Fact]
        public void GetConfigInfoFailsForEmptyUrlMissingFileAndMissingElement()
        {
            string partial = Path.Combine(dir, "partial.xml");
            // This file holds only a Version element. The test expects a config missing the other
            // elements to be rejected, not partly filled in.
            XmlHelper.Instance.SaveToXml(partial, new Dictionary<string, string>() { { "Version", "2.5" } });

            // There are three failing inputs: an empty string, a file that does not exist, and the
            // partial file. Each must give false with a null UpdateInfo, not an exception.
            foreach (string url in new[] { "", Path.Combine(dir, "none.xml"), partial })
            {
                Tuple<bool, UpdateInfo> result = DownloadHelper.GetConfigInfo(url);
                Assert.False(result.Item1);
                Assert.Null(result.Item2);
            }
        }

        [Fact]
        public void DownloadZipWritesTempZipIntoExistingFolderOnly()
        {
            string target = Path.Combine(dir, "app");
            Directory.CreateDirectory(target);

            Assert.True(DownloadHelper.DownloadZip(server.BaseUrl + "Setup/Alrano.zip", target));
            Assert.Equal(zipBytes, File.ReadAllBytes(Path.Combine(target, "temp.zip")));
            // The "none" folder is never created, so the download is expected to return false. It
            // must not create the folder.
            Assert.False(DownloadHelper.DownloadZip(server.BaseUrl + "Setup/Alrano.zip", Path.Combine(dir, "none")));
        }

        [Fact]
        public void DownLoadXMLConfigWritesVersionConfig()
        {
            string target = Path.Combine(dir, "app");
            Directory.CreateDirectory(target);

            Assert.True(DownloadHelper.DownLoadXMLConfig(server.BaseUrl + "Setup/VersionConfig.xml", target));
            // The downloaded copy must match the file the server was loaded from, byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "VersionConfig.xml")), File.ReadAllBytes(Path.Combine(target, "VersionConfig.xml")));
        }

        [Fact]
        public void GetZipTotalSizeGivesServedLengthOrZero()
        {
            Assert.Equal(zipBytes.Length, DownloadHelper.GetZipTotalSize(server.BaseUrl + "Setup/Alrano.zip"));
            // An unknown path gets a 404 from LocalServer, and the size is then expected to be 0.
            Assert.Equal(0, DownloadHelper.GetZipTotalSize(server.BaseUrl + "Setup/none.zip"));
        }

        [Fact]
        public void ZipHelperUnZipUnpacksOverAnEarlierRun()
        {
            string zipPath = Path.Combine(dir, "temp.zip");
            // Builds a real archive with one nested entry. Closing the entry stream and then the
            // archive finishes the file before UnZip reads it.
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("Alrano/bin/Alrano.dll").Open()))
                {
                    w.Write("new");
                }
            }
            string temp = Path.Combine(dir, "temp");
            // An "old" file at the entry's path stands for an earlier update. UnZip must overwrite
            // it instead of failing because the file already exists.
            Directory.CreateDirectory(Path.Combine(temp, "Alrano", "bin"));
            File.WriteAllText(Path.Combine(temp, "Alrano", "bin", "Alrano.dll"), "old");

            ZipHelper.UnZip(zipPath, temp);

            Assert.Equal("new", File.ReadAllText(Path.Combine(temp, "Alrano", "bin", "Alrano.dll")));
        }

        [Fact]
        public void UnZipCopyStepFailsWhenAFileCannotBeReplaced()
        {
            string source = Path.Combine(dir, "temp");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "Alrano.dll"), "new");
            string target = Path.Combine(dir, "app");
            //目标文件被占用：在其位置放一个文件夹，复制必然失败
            Directory.CreateDirectory(target + "\\" + "Alrano.dll");
            // CopyDirectory is private static, so it is called by reflection with a null target.
            // Invoke wraps whatever the method throws in TargetInvocationException, which is why
            // that wrapper is asserted.
            MethodInfo copyDirectory = typeof(DownloadHelper).GetMethod("CopyDirectory", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Throws<TargetInvocationException>(() => copyDirectory.Invoke(null, new object[] { source, target }));
        }
    }
}
