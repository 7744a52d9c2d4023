using System;
using System.Collections;
using System.Xml;

namespace TcpSerSharp.tcpser4j.binding;

/// <summary>
/// The root of config.xml: the master phone book and the modem pools.
/// </summary>
[Serializable]
public class Settings
{
    private static Settings _instance = new Settings();

    private PhoneBook _oPhoneBook = null;

    private ArrayList _oModemPool = new ArrayList();

    public Settings()
    {
    }

    public Settings(XmlElement el) : this()
    {
        this.readXML(el);
    }

    public static Settings Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Replaces what was read before with the contents of root, and returns this.
    /// </summary>
    public virtual Settings Init(XmlElement root)
    {
        this._oPhoneBook = null;
        this._oModemPool.Clear();
        this.readXML(root);
        return this;
    }

    public virtual PhoneBook PhoneBook
    {
        get => this._oPhoneBook;
        set => this._oPhoneBook = value;
    }

    public virtual int ModemPoolSize
    {
        get
        {
            return this._oModemPool.Count;
        }
    }

    public virtual ModemPool getModemPool(int i)
    {
        return (ModemPool)this._oModemPool[i];
    }

    /// <summary>
    /// ModemPool children are appended in document order; for PhoneBook the last child wins.
    /// </summary>
    public virtual void readXML(XmlElement el)
    {
        foreach (XmlNode node in el.ChildNodes)
        {
            if (node is not XmlElement child)
            {
                continue;
            }

            switch (child.Name)
            {
                case "PhoneBook":
                    this.PhoneBook = new PhoneBook(child);
                    break;
                case "ModemPool":
                    this._oModemPool.Add(new ModemPool(child));
                    break;
            }
        }
    }
}
