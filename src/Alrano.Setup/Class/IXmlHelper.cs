using Alrano.AutoUpdater.Model;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Alrano.AutoUpdater.Class
{
    /// <summary>
    /// XML操作接口
    /// </summary>
    public interface IXmlHelper
    {
        /// <summary>
        /// 将配置信息保存为xml格式 通过Dictionary存储
        /// </summary>
        void SaveToXml(string path, Dictionary<string, string> dic);

        /// <summary>
        /// 保存xml 通过UpdateInfo属性保存
        /// </summary>
        void SaveToXml(string path, List<UpdateInfo> info);

        /// <summary>
        /// 从xml文件中读取整个文档
        /// </summary>
        XDocument ReadFromXml(string path);

        /// <summary>
        /// 从xml 文档中读取根节点
        /// </summary>
        XElement ReadFromXml(XDocument document);

        /// <summary>
        /// 读取配置文件信息
        /// </summary>
        Dictionary<string, string> ReadConfigOfManuscript(string path);

        /// <summary>
        /// 读取版本信息
        /// </summary>
        UpdateInfo ReadVersionConfig(Stream s);
    }
}
