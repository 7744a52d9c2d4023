/*
 * Starts the application. It configures log4net, loads config.xml, turns its phone book into a
 * lookup table and creates one ModemPoolThread per configured pool. Stop terminates them all. The
 * pools live in a static list, so every instance shares them.
 */
using TcpSerSharp.hayes;
using TcpSerSharp.io;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using log4net.Config;
using log4net;
using TcpSerSharp.tcpser4j.binding;
using Path = System.IO.Path;

namespace TcpSerSharp.tcpser4j;

public class TcpSerial
{
    private static ILog _log = log4net.LogManager.GetLogger(typeof(TcpSerial));

    private static ArrayList _alModemPools = new ArrayList();

    /// <summary>
    /// Keys are trimmed and lower-cased, so " AB " and "ab" become one key, and a later entry
    /// overwrites an earlier one.
    /// </summary>
    public static void BuildPhoneBook(PhoneBook pb, Dictionary<String, object> p)
    {
        int i = 0, size = pb.EntrySize;
        Entry entry;
        for (; i < size; i++)
        {
            entry = pb.getEntry(i);
            // An entry without a number has nothing to dial by and is skipped.
            if (entry.Number != null)
                p[entry.Number.Trim().ToLower()] = entry.Value;
        }
    }

    public void Start()
    {
        XmlConfigurator.Configure();
        _log.Info("Started application.");
        Settings set;
        StreamReader reader;
        XmlDocument doc;
        ModemPoolThread pool;
        var dps = new Dictionary<String, object>();

        // A config.xml in the TcpSerSharp directory of the shared application-data folder takes
        // precedence. Otherwise the relative name resolves against the current directory.
        String config = "config.xml";
        var commonData =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        if (File.Exists(Path.Combine(commonData, "TcpSerSharp", config)))
        {
            config = Path.Combine(commonData, "TcpSerSharp", config);
        }
        
        // load the ModemPools object with the configuration file
        try
        {
            reader = new StreamReader(config);
            doc = new XmlDocument();
            using (reader)
            {
                doc.Load(reader);
            }
            set = Settings.Instance.Init(doc.DocumentElement);

            if (set.PhoneBook != null)
            {
                TcpSerial.BuildPhoneBook(set.PhoneBook, dps);
            }

            int i = 0, size = set.ModemPoolSize;
            for (; i < size; i++)
            {
                pool = new ModemPoolThread(set.getModemPool(i), dps);
                TcpSerial._alModemPools.Add(pool);
            }
        }
        catch (Exception e)
        {
            // Any failure is logged and swallowed, so Start returns normally. Pools created before
            // the failure stay in the list and are still terminated by Stop.
            TcpSerial._log.Fatal(e);
        }
    }

    public void Stop()
    {
        TcpSerial._alModemPools.Cast<ModemPoolThread>().ToList()
            .ForEach(o => o.Terminate());
        TcpSerial._log.Debug("TCPSerial application terminating.");
    }
}
