using System;
using System.IO;
using System.Xml.Linq;

/// <summary>
/// Settings read once from Config.xml beside the program, before the first script reads them.
/// </summary>
public class XMLManager
{
    static XElement config = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Config.xml")).Root;

    //接收骑行数据的端口
    public static string UDPPort = config.Element("UDPPort").Value;
    //本机发送开始消息的端口
    public static string UDP_Port = config.Element("UDP_Port").Value;
    public static string English = config.Element("English").Value;
}
