/*
 * Compares a local version descriptor with a remote one, then either launches the installed
 * program or downloads, unpacks and installs a newer package. Init runs when the window loads and
 * when the update button is clicked. It reads VersionConfig.xml from the base directory, follows
 * its VersionXml entry to the remote descriptor, and starts an asynchronous WebClient download of
 * the package. The completion handler stops the running program, unzips over the base directory on
 * a worker thread, replaces the local descriptor with the remote one and offers a restart. Init
 * fills sourceUrl, softName and zipUnit, and the later handlers read them, so those handlers
 * depend on Init getting that far.
 */
using Alrano.AutoUpdater.Class;
using Alrano.AutoUpdater.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AutoUpdateTool
{
    /// <summary>
    /// AutoUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class AutoUpdate : System.Windows.Window
    {
        /// <summary>
        /// 定时器
        /// </summary>
        DispatcherTimer dt = new DispatcherTimer();
        /// <summary>
        /// 下载完成的大小
        /// </summary>
        double zipCompleteSize;
        /// <summary>
        /// 文件总大小
        /// </summary>
        double zipTotalSize;
        /// <summary>
        /// 文件位置
        /// </summary>
        string zipFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "temp.zip");
        /// <summary>
        /// 下载文件路径
        /// </summary>
        string sourceUrl = string.Empty;
        /// <summary>
        /// 软件名称
        /// </summary>
        string softName = string.Empty;
        /// <summary>
        /// 文件单位
        /// </summary>
        string zipUnit = "KB";
        /// <summary>
        /// 是否已完成
        /// </summary>
        bool DownloadIsComplete = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AutoUpdate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private async void Init()
        {

            try
            {
                // The button stays disabled during the check and is re-enabled on each failure
                // path so the user can retry. Once a download starts it stays disabled until the
                // completion handler decides.
                this.buttonUpdate.IsEnabled = false;
                this.lb_Status.Content = "正在获取新版本信息,请耐心等待";
                // BaseDirectory ends with a separator, so GetVersionInfo can append
                // VersionConfig.xml to it directly.
                Tuple<bool, UpdateInfo> resultLocal = GetVersionInfo(System.AppDomain.CurrentDomain.BaseDirectory);

                // With no readable local descriptor a default one is written, so the next click
                // can read it and go on.
                if (resultLocal.Item1 == false)
                {
                    this.buttonUpdate.IsEnabled = true;
                    InitConfigXML();
                    this.lb_Status.Content = "初始化出错,请重试。";
                    return;
                }
                // These values are kept in fields because the progress and completion handlers run
                // later and have no access to the local descriptor.
                this.sourceUrl = resultLocal.Item2.DownLoadUrl;
                this.softName = resultLocal.Item2.SoftName;
                this.zipUnit = resultLocal.Item2.DownloadFileUnit;
                string remoteXmlPath = resultLocal.Item2.VersionXml;//服务器地址
                // If the program file is missing, the version comparison below is skipped, so a
                // failed remote fetch still leads to a download from the local DownLoadUrl. If the
                // file exists, a failed fetch leaves Item2 null, the comparison throws, and the
                // catch reports a failed update.
                Tuple<bool, UpdateInfo> resultRemote = GetVersionInfo(remoteXmlPath);
                string dirPath = System.AppDomain.CurrentDomain.BaseDirectory;//目录
                string appName = resultLocal.Item2.SoftName;//当前应用程序名称
                // The next check launches the installed program instead of updating only when the
                // file exists and its local version is at least the remote one. System.Version
                // compares part by part: 1.10 beats 1.9, and 1.0 equals 1.0. An unparsable version
                // string throws into the catch.
                string localAppPath = Path.Combine(dirPath, appName + ".exe");//本地程序路径
                //进行版本判断下载指定版本
                if (File.Exists(localAppPath) && new Version(resultLocal.Item2.Version) >= new Version(resultRemote.Item2.Version))
                {
                    // Item1 is always true here because of the early return above. An empty
                    // SoftName skips the launch and just returns.
                    if (resultLocal.Item1 && !string.IsNullOrEmpty(resultLocal.Item2.SoftName))
                    {
                        this.lb_Status.Content = "正在启动应用,请稍后!";
                        if (StartMainProcess(localAppPath))
                        {
                            // The updater closes only if Process.Start succeeded; otherwise the
                            // window stays open showing the launching message.
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                    return;//当前应用为最新版本，无需更新直接退出
                }
                if (resultRemote.Item1)
                {
                    this.tb_IntroduceContent.Text = resultRemote.Item2.UpdateContent;
                }
                this.lb_Status.Content = "获取新版本信息成功,开始下载文件!";
                // This returns as soon as the asynchronous download starts, and the update
                // continues in WebClient_DownloadFileCompletedAsync.
                DownloadZip(this.sourceUrl, dirPath, remoteXmlPath);
            }
            catch (Exception ex)
            {
                buttonUpdate.IsEnabled = true;
                this.lb_Status.Content = "更新失败,请重试!";
            }
        }

        /// <summary>
        /// 下载更新文件 
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="targetDirPath">存放路径</param>
        /// <param name="remoteXmlPath">xml路径</param>

        private void DownloadZip(string url, string targetDirPath, string remoteXmlPath)
        {
            // The file is written as temp.zip in targetDirPath, the name DownloadHelper.UnZip
            // expects.
            string zipPath = Path.Combine(targetDirPath, "temp.zip");
            if (!Directory.Exists(targetDirPath))
            {//判断下载路径是否存在
                return;
            }

            try
            {
#pragma warning disable CA1416 // 验证平台兼容性
                WebClient client = new WebClient();
#pragma warning restore CA1416 // 验证平台兼容性
                // The QueryString entries carry targetDirPath and remoteXmlPath to the completion
                // handler, which reads them back from the sender. WebClient also appends them to
                // the request URL as query parameters.
                client.QueryString.Add("targetDirPath", targetDirPath);
                client.QueryString.Add("remoteXmlPath", remoteXmlPath);
                client.DownloadFileCompleted += WebClient_DownloadFileCompletedAsync;//文件下载完成事件
                client.DownloadProgressChanged += WebClient_DownloadProgressChanged;//进度条刷新事件
                // DownloadFileAsync returns at once. Both handlers are raised on the UI thread's
                // context, which is why they can set controls directly.
                client.DownloadFileAsync(new System.Uri(url), zipPath);
                return;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 文件下载过程中显示进度
        /// </summary>
#pragma warning disable CA1416 // 验证平台兼容性
        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
#pragma warning restore CA1416 // 验证平台兼容性
        {
            this.proBar.Minimum = 0;
            this.proBar.Maximum = 100;
            // The bar range is fixed at 0 to 100, so WebClient's percentage is used as is.
            this.proBar.Value = e.ProgressPercentage;
            // Both counts are integer-divided by 1024, giving whole kilobytes before zipUnit is
            // appended: 1536000 of 3072000 bytes shows as 1500/3000KB. A server that sends no
            // length reports -1, which shows as 0.
            this.lb_Status.Content = (e.BytesReceived / 1024).ToString() + "/" + (e.TotalBytesToReceive / 1024).ToString() + this.zipUnit;
        }

        /// <summary>
        /// 文件下载完成
        /// </summary>
#pragma warning disable CA1416 // 验证平台兼容性
        private async void WebClient_DownloadFileCompletedAsync(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
#pragma warning restore CA1416 // 验证平台兼容性
        {
            //文件下载完成
            if (e.Error != null)
            {
                // After a download error the button is re-enabled and the handler returns before
                // anything is stopped or unpacked.
                this.buttonUpdate.IsEnabled = true;
                this.lb_Status.Content = "下载新版本文件失败，请重试";
                return;
            }
            if (e.UserState != null)
            {
                this.lb_Status.Content = "文件已下载，正在复制文件";
            }

#pragma warning disable CA1416 // 验证平台兼容性
            // The values stored in DownloadZip are read back from the sending client, so this
            // handler does not depend on fields for them.
            string remoteXmlPath = ((WebClient)sender).QueryString["remoteXmlPath"];
            string targetDirPath = ((WebClient)sender).QueryString["targetDirPath"];
#pragma warning restore CA1416 // 验证平台兼容性

            // The running program is stopped first so its files can be overwritten; processes are
            // matched by SoftName without the .exe extension.
            KillProcess(this.softName);

            // Unzipping and copying run on a worker thread so the window stays responsive. Status
            // changes inside go through Dispatcher.Invoke because controls belong to the UI
            // thread.
            bool unZipFlag = await Task.Run(() =>
            {
                bool flag;
                try
                {
                    //解压缩文件
                    this.Dispatcher.Invoke(() =>
                    {
                        this.lb_Status.Content = "正在解压文件...";
                    });
                    // The same directory is passed twice, so temp.zip is read from the base
                    // directory, unpacked into base\temp, and copied back over the base directory.
                    flag = DownloadHelper.UnZip(targetDirPath, targetDirPath, this.proBar);
                    if (flag)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.lb_Status.Content = "解压文件完成!";
                        });
                    }
                    return flag;
                }
                catch (Exception ex)
                {
                    return false;
                }
            });

            // After the await the handler is back on the UI thread, so controls are updated
            // directly again.
            if (unZipFlag)
            {
                //下载配置文件
                bool xmlOk = DownloadHelper.DownLoadXMLConfig(remoteXmlPath, System.AppDomain.CurrentDomain.BaseDirectory);
                // The remote descriptor replaces the local VersionConfig.xml only after a
                // successful unpack. The local version then equals the remote one, so the next
                // Init launches the program instead of downloading.
                if (!xmlOk)
                {
                    MessageBox.Show("配置文件下载失败");
                    return;
                }
                this.lb_Status.Content = "更新完成";
                var resultDialog = MessageBox.Show("是否重新启动应用?", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (resultDialog == MessageBoxResult.Yes)
                {
                    this.lb_Status.Content = "正在重启应用,请稍后!";
                    string dirPath = System.AppDomain.CurrentDomain.BaseDirectory;//目录
                    // The new descriptor is read again so the restart uses the SoftName it names.
                    Tuple<bool, UpdateInfo> resultCurrent = DownloadHelper.GetConfigInfo(dirPath + "\\VersionConfig.xml");

                    if (resultCurrent.Item1 && !string.IsNullOrEmpty(resultCurrent.Item2.SoftName))
                    {
                        string appName = resultCurrent.Item2.SoftName;//当前应用程序名称
                        string localAppPath = Path.Combine(dirPath, appName + ".exe");//本地程序路径
                        if (StartMainProcess(localAppPath))
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                }
                else
                {
                    // If the user declines the restart, the window stays open with the button
                    // enabled.
                    this.buttonUpdate.IsEnabled = true;
                }
            }
            else
            {
                this.buttonUpdate.IsEnabled = true;
                this.lb_Status.Content = "更新失败,请重试!";
            }

        }
        /// <summary>
        /// 结束进程
        /// </summary>
        /// <param name="name">进程名称</param>
        private void KillProcess(string name)
        {
            var processes = Process.GetProcessesByName(name);
            // Each process with that name is killed and waited for, so its files are released
            // before the copy starts.
            foreach (var process in processes)
            {
                process.Kill();
                process.WaitForExit();
            }
        }
        /// <summary>
        /// 启动主程序进程
        /// </summary>
        /// <param name="path">启动路径</param>
        /// <returns></returns>
        private bool StartMainProcess(string path)
        {
            try
            {
                // Any failure to start, such as a missing file, returns false instead of throwing.
                Process.Start(path);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <param name="path">url地址</param>
        /// <returns></returns>
        private Tuple<bool, UpdateInfo> GetVersionInfo(string path)
        {
            string filePath = String.Empty;//定义文件路径
            // A path that already names VersionConfig.xml is used as is. Anything else is treated
            // as a directory or base URL that ends in a separator: a base directory ending in a
            // backslash becomes ...\VersionConfig.xml.
            if (path.Contains("VersionConfig.xml"))
            {
                filePath = path;
            }
            else
            {
                filePath = path + "VersionConfig.xml";
            }
            return DownloadHelper.GetConfigInfo(filePath);
        }
        /// <summary>
        /// 获取文件总大小
        /// </summary>
        private void GetZipFileTotalSize()
        {
            zipTotalSize = DownloadHelper.GetZipTotalSize(this.sourceUrl);
            // The byte count is converted to zipUnit: 3145728 bytes with MB gives 3. Any other
            // unit, including Byte, keeps the raw byte count.
            switch (zipUnit)
            {
                case "KB":
                    zipTotalSize = zipTotalSize / 1024;
                    break;
                case "MB":
                    zipTotalSize = zipTotalSize / 1024 / 1024;
                    break;
                case "GB":
                    zipTotalSize = zipTotalSize / 1024 / 1024 / 1024;
                    break;
            }
            zipTotalSize = Math.Round(zipTotalSize, 2);


        }


        /// <summary>
        /// 启动定时器
        /// </summary>
        private void StartTimer()
        {
            // A DispatcherTimer ticks on the UI thread every 100 ms, so dt_Tick can set controls
            // directly.
            dt.Interval = TimeSpan.FromMilliseconds(100d);
            dt.Tick += dt_Tick;
            dt.Start();
        }

        /// <summary>
        ///  更新文件大小数据
        /// </summary>
        private void dt_Tick(object? sender, EventArgs e)
        {
            if (File.Exists(this.zipFile))
            {

                // Nothing is shown until temp.zip exists and the total is nonzero. GetZipTotalSize
                // also returns zero on failure, and this check keeps the division below from
                // reaching infinity.
                if (zipTotalSize == 0)
                {
                    return;
                }

                // The partial file's length is converted to the same unit as zipTotalSize so their
                // ratio is a percentage: 1.5 MB of 3 MB shows 50. An unknown unit leaves
                // zipCompleteSize at its previous value.
                switch (zipUnit)
                {
                    case "Byte":
                        zipCompleteSize = Math.Round((double)new FileInfo(zipFile).Length, 2);
                        break;
                    case "KB":
                        zipCompleteSize = Math.Round(((double)new FileInfo(zipFile).Length / 1024), 2);
                        break;
                    case "MB":
                        this.zipCompleteSize = Math.Round(((double)new FileInfo(zipFile).Length / 1024 / 1024), 2);
                        break;
                    case "GB":
                        zipCompleteSize = Math.Round(((double)new FileInfo(zipFile).Length / 1024 / 1024 / 1024), 2);
                        break;
                }
                // Once DownloadIsComplete is set, the bar resets and the timer stops; until then
                // the bar and label follow the growing file.
                if (DownloadIsComplete)
                {
                    this.proBar.Value = 0;
                    this.dt.Stop();

                }
                else
                {
                    this.proBar.Value = Math.Round(zipCompleteSize / zipTotalSize * 100, 2);
                    this.lb_Status.Content = zipCompleteSize.ToString() + "/" + zipTotalSize.ToString() + zipUnit;
                }
            }
        }

        /// <summary>
        /// 点击事件
        /// </summary>
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            // A retry reruns the whole check from the local descriptor, including any default that
            // InitConfigXML wrote after a failure.
            Init();
        }
        /// <summary>
        /// 配置文件
        /// </summary>
        private void btn_Xml_Click(object sender, RoutedEventArgs e)
        {
            // Overwrites the local VersionConfig.xml with a descriptor for the current sourceUrl
            // and fixed values. Size is the byte count divided by 1024 and rounded to three
            // places, so 13335552 bytes gives 13023KB.
            UpdateInfo update = new UpdateInfo()
            {
                DownLoadUrl = this.sourceUrl,
                //文件地址
                Size = Math.Round(DownloadHelper.GetZipTotalSize(this.sourceUrl) / 1024, 3).ToString() + "KB",
                //文件大小
                Time = DateTime.Now.ToString(),
                //发布时间
                UpdateContent = "版本提供了丰富的功能...",
                //更新内容
                Version = "6.0.0",//当前版本
                AutoUpdateToolUrl = "",
                //自动更新程序下载地址
                DownloadFileUnit = "KB",
                //下载单位
                SoftName = "SeriesApp",
                //程序名称
                ToolVersion = "1.0.0",
                //自动更新程序版本
                VersionXml = @"E:\work\VersionConfig.xml",
                //xml 更新服务器地址
            };
            XmlHelper.Instance.SaveToXml(System.AppDomain.CurrentDomain.BaseDirectory + "VersionConfig.xml", new List<UpdateInfo>() { update });
        }

        /// <summary>
        /// 初始化xml配置文件
        /// </summary>
        private void InitConfigXML()
        {
            // Joining with plain concatenation relies on BaseDirectory ending in a separator.
            var filePath = System.AppDomain.CurrentDomain.BaseDirectory + "VersionConfig.xml";
            // The default has Version 1.0 and SoftName Alrano, and its VersionXml points at the
            // remote descriptor, so the next Init can fetch the remote version and download the
            // package.
            UpdateInfo update = new UpdateInfo()
            {
                DownLoadUrl = "http://download.example/Setup/Alrano.zip",
                Size = "13023KB",
                Time = DateTime.Now.ToString(),
                UpdateContent = "示例跨境电商CRM系统系统安装程序...",
                Version = "1.0",
                AutoUpdateToolUrl = "http://download.example/Setup/",
                DownloadFileUnit = "KB",
                SoftName = "Alrano",
                ToolVersion = "1.0",
                VersionXml = "http://download.example/Setup/VersionConfig.xml"
            };
            XmlHelper.Instance.SaveToXml(filePath, new List<UpdateInfo>() { update });
        }


        /// <summary>
        /// 加载完成事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Init also runs when the window loads, so the check starts without a click.
            Init();
        }
    }
}
