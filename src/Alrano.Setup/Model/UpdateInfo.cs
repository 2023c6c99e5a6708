using System;

namespace Alrano.AutoUpdater.Model
{
    /// <summary>
    /// Every field is kept as the text read from VersionConfig.xml. Version is parsed with
    /// System.Version only where it is compared, and Size is a display string such as "13023KB",
    /// not a number.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        { get; set; }
        /// <summary>
        /// 更新软件版本
        /// </summary>
        public string ToolVersion
        {
            get; set;
        }
        /// <summary>
        /// 更新软件路径
        /// </summary>
        public string AutoUpdateToolUrl
        {
            get; set;
        }
        /// <summary>
        /// 配置文件地址
        /// </summary>
        public string VersionXml
        {
            get; set;
        }

        /// <summary>
        /// 更新内容
        /// </summary>
        public string UpdateContent
        { get; set; }

        /// <summary>
        /// 更新文件下载路径
        /// </summary>
        public string DownLoadUrl
        { get; set; }
        /// <summary>
        /// 软件名称
        /// </summary>
        public string SoftName
        { get; set; }
        /// <summary>
        /// 文件大小单位
        /// </summary>
        public string DownloadFileUnit
        { get; set; }

        /// <summary>
        /// 更新日期
        /// </summary>
        public string Time
        {
            get; set;
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        public string Size { get; set; }

    }
}
