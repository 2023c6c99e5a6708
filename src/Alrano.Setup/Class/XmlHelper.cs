/*
 * Reads and writes the flat XML descriptor used by the updater: a root named AutoConfig whose
 * direct children each hold one value. A lazily created shared instance is reached through
 * Instance. The two SaveToXml overloads build that root either from a dictionary or from
 * UpdateInfo properties and then save it to a path. On the read side, a document is loaded from a
 * file or a stream, its root is taken, and the children become either a name-to-value dictionary
 * or an UpdateInfo. Reads from a file path return null for a missing or unparsable file instead of
 * throwing.
 */
using Alrano.AutoUpdater.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Alrano.AutoUpdater.Class
{
    /// <summary>
    /// XML操作类
    /// </summary>
    public class XmlHelper : IXmlHelper
    {
        /// <summary>
        /// 实例化唯一对象
        /// </summary>
        private static XmlHelper ins = null;
        /// <summary>
        /// 锁线程
        /// </summary>
        private static object _insLocker = new object();//锁线程
#pragma warning disable CS1591
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static XmlHelper Instance
#pragma warning restore CS1591
        {
            get
            {
                if (ins == null)
                {
                    lock (_insLocker)
                    {
                        if (ins == null)
                        {
                            ins = new XmlHelper();
                        }
                    }
                }
                return ins;
            }
        }

        /// <summary>
        /// 将配置信息保存为xml格式 通过Dictionary存储
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="dic">数据</param>
        public void SaveToXml(string path, Dictionary<string, string> dic)
        {
            // A null or empty path or a null dictionary makes the call a silent no-op, and no file
            // is written.
            if (string.IsNullOrEmpty(path) || dic == null)
            {
                return;
            }
            //名称为"AutoConfig"根节点
            XElement rootElement = new XElement("AutoConfig");

            //遍历配置内容 依次将其添加到节点上
            foreach (KeyValuePair<string, string> one in dic)
            {
                // SetElementValue creates or replaces a child named by the key, so each key gives
                // one element. A null value removes that element, and a key that is not a valid
                // XML name throws.
                rootElement.SetElementValue(one.Key, one.Value);
            }
            //保存xml文件
            rootElement.Save(path);
        }

        /// <summary>
        /// 保存xml 通过UpdateInfo属性保存
        /// </summary>
        /// <param name="path"></param>
        /// <param name="info"></param>
        public void SaveToXml(string path, List<UpdateInfo> info)
        {
            if (string.IsNullOrEmpty(path) || info == null)
            {
                return;
            }
            //名称为"AutoConfig"根节点
            XElement rootElement = new XElement("AutoConfig");

            //遍历配置内容 依次将其添加到节点上
            foreach (UpdateInfo one in info)
            {
                // Every item writes the same fixed element names under one root, so with several
                // items the last item's values are the ones saved. A null property removes its
                // element, because SetElementValue drops an element when it is set to null.
                rootElement.SetElementValue("Version", one.Version);
                rootElement.SetElementValue("UpdateContent", one.UpdateContent);
                rootElement.SetElementValue("DownLoadUrl", one.DownLoadUrl);
                rootElement.SetElementValue("Time", one.Time);
                rootElement.SetElementValue("Size", one.Size);
                rootElement.SetElementValue("DownloadFileUnit", one.DownloadFileUnit);
                rootElement.SetElementValue("SoftName", one.SoftName);
                rootElement.SetElementValue("AutoUpdateToolUrl", one.AutoUpdateToolUrl);
                rootElement.SetElementValue("ToolVersion", one.ToolVersion);
                rootElement.SetElementValue("VersionXml", one.VersionXml);
            }
            //保存xml文件
            rootElement.Save(path);
        }

        /// <summary>
        ///  从xml文件中读取整个文档
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>

        public XDocument ReadFromXml(string path)
        {
            // A missing file and a load error both return null, which the XDocument overload
            // passes on as a null root.
            if (!File.Exists(path))
            {
                return null;
            }

            XDocument doc = null;
            try
            {
                doc = XDocument.Load(path);
            }
            catch (Exception ex)
            {
                return null;
            }
            return doc;
        }

        /// <summary>
        /// 从xml 文档中读取根节点
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public XElement ReadFromXml(XDocument document)
        {
            if (document == null)
            {
                return null;
            }
            return document.Root;
        }

        /// <summary>
        /// 读取配置文件信息
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Dictionary<string, string> ReadConfigOfManuscript(string path)
        {
            Dictionary<string, string> dicConfig = new Dictionary<string, string>();
            XDocument document = ReadFromXml(path);
            XElement element = ReadFromXml(document);
            // A missing or unreadable file gives null here, not an empty dictionary, so callers
            // must tell the two cases apart.
            if (element == null)
            {
                return null;
            }
            IEnumerable<XElement> xElements = element.Elements();
            foreach (var item in xElements)
            {
                // Each direct child of the root becomes one entry keyed by its element name. A
                // name that appears twice makes Add throw.
                dicConfig.Add(item.Name.ToString(), item.Value);
            }
            return dicConfig;
        }
        /// <summary>
        /// 读取版本信息
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public UpdateInfo ReadVersionConfig(Stream s)
        {
            // Parse errors from the stream reach the caller; GetConfigInfo turns them into a
            // failed result.
            XDocument document = XDocument.Load(s);
            XElement element = ReadFromXml(document);
            if (element == null)
            {
                return null;
            }

            IEnumerable<XElement> xElements = element.Elements();
            // Each property takes the first child with the matching name, so element order does
            // not matter and extra elements are ignored. First throws if any of the ten expected
            // elements is absent, so a descriptor that lacks one field fails as a whole.
            UpdateInfo info = new UpdateInfo()
            {
                DownLoadUrl = xElements.Where(p => p.Name == "DownLoadUrl").Select(x => x.Value).First(),
                Version = xElements.Where(p => p.Name == "Version").Select(x => x.Value).First(),
                Size = xElements.Where(p => p.Name == "Size").Select(x => x.Value).First(),
                Time = xElements.Where(p => p.Name == "Time").Select(x => x.Value).First(),
                UpdateContent = xElements.Where(p => p.Name == "UpdateContent").Select(x => x.Value).First(),
                DownloadFileUnit = xElements.Where(p => p.Name == "DownloadFileUnit").Select(x => x.Value).First(),
                SoftName = xElements.Where(p => p.Name == "SoftName").Select(x => x.Value).First(),
                AutoUpdateToolUrl = xElements.Where(p => p.Name == "AutoUpdateToolUrl").Select(x => x.Value).First(),
                ToolVersion = xElements.Where(p => p.Name == "ToolVersion").Select(x => x.Value).First(),
                VersionXml = xElements.Where(p => p.Name == "VersionXml").Select(x => x.Value).First()
            };
            return info;
        }
    }
}
