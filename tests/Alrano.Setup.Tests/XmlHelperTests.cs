/*
 * Round-trip tests for the XmlHelper singleton. An UpdateInfo list is saved and read back through
 * ReadVersionConfig with every field checked. A dictionary is saved and read back through
 * ReadConfigOfManuscript. A missing or truncated file must give null. Each test instance gets its
 * own temp folder, which Dispose deletes. Sample is also used by DownloadHelperTests, so both
 * classes work from the same config values.
 */
using Alrano.AutoUpdater.Class;
using Alrano.AutoUpdater.Model;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Alrano.AutoUpdater.Tests
{
    public class XmlHelperTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void VersionConfigSavedFromListIsReadBackWithAllFields()
        {
            string path = Path.Combine(dir, "VersionConfig.xml");
            XmlHelper.Instance.SaveToXml(path, new List<UpdateInfo>() { Sample("http://127.0.0.1/Alrano.zip") });

            UpdateInfo info;
            // The stream is closed before the assertions and before Dispose deletes the folder. An
            // open handle could block the delete.
            using (FileStream s = File.OpenRead(path))
            {
                info = XmlHelper.Instance.ReadVersionConfig(s);
            }

            Assert.Equal("2.5", info.Version);
            Assert.Equal("新版本", info.UpdateContent);
            Assert.Equal("http://127.0.0.1/Alrano.zip", info.DownLoadUrl);
            Assert.Equal("2026-12-10", info.Time);
            Assert.Equal("12KB", info.Size);
            Assert.Equal("KB", info.DownloadFileUnit);
            Assert.Equal("Alrano", info.SoftName);
            Assert.Equal("http://127.0.0.1/Setup/", info.AutoUpdateToolUrl);
            Assert.Equal("1.0", info.ToolVersion);
            Assert.Equal("http://127.0.0.1/VersionConfig.xml", info.VersionXml);
        }

        [Fact]
        public void DictionarySavedIsReadBackByReadConfigOfManuscript()
        {
            string path = Path.Combine(dir, "config.xml");
            var dic = new Dictionary<string, string>() { { "Server", "127.0.0.1" }, { "Port", "8080" } };

            XmlHelper.Instance.SaveToXml(path, dic);

            // Dictionary equality compares the key and value pairs, so both entries must come back
            // with the same text.
            Assert.Equal(dic, XmlHelper.Instance.ReadConfigOfManuscript(path));
        }

        [Fact]
        public void MissingOrBrokenFileGivesNull()
        {
            string broken = Path.Combine(dir, "broken.xml");
            // The elements are never closed, so the text is not well-formed XML.
            File.WriteAllText(broken, "<AutoConfig><Version>");

            // Both a missing file and broken XML are expected to give null, not an exception.
            Assert.Null(XmlHelper.Instance.ReadConfigOfManuscript(Path.Combine(dir, "none.xml")));
            Assert.Null(XmlHelper.Instance.ReadFromXml(broken));
        }

        /// <summary>
        /// Only the download URL varies between callers. All ten fields hold different values, so
        /// reading one field back into another would fail an assertion.
        /// </summary>
        internal static UpdateInfo Sample(string downLoadUrl)
        {
            return new UpdateInfo()
            {
                Version = "2.5",
                UpdateContent = "新版本",
                DownLoadUrl = downLoadUrl,
                Time = "2026-12-10",
                Size = "12KB",
                DownloadFileUnit = "KB",
                SoftName = "Alrano",
                AutoUpdateToolUrl = "http://127.0.0.1/Setup/",
                ToolVersion = "1.0",
                VersionXml = "http://127.0.0.1/VersionConfig.xml"
            };
        }
    }
}
