/*
 * Holds one modem's settings read from a config.xml element. Attributes become fields that stay
 * null when absent. Initialization and EventActionInfo children are kept in order, and a
 * CaptiveModem child is parsed recursively as another ModemInfo. readXML can run again on a filled
 * object: it overwrites the attributes present, appends to the lists, and replaces the phone book
 * and captive modem.
 */
using System;
using System.Collections;
using System.Xml;
using TcpSerSharp.xml.binding;

namespace TcpSerSharp.tcpser4j.binding;

/// <summary>
/// A modem of a pool (TemplateModem, Modem or CaptiveModem): its port, init strings, event
/// actions and phone book. Members whose attribute or child is absent stay null.
/// </summary>
[Serializable]
public class ModemInfo
{
    private string _oType = null;

    private string _oDevice = null;

    /// <summary>
    /// Nullable so an absent attribute, null, can be told apart from 0 or false.
    /// </summary>
    private int? _oSpeed = null;

    private bool? _oInvertDCD = null;

    /// <summary>
    /// Untyped lists. getInitialization and getEventAction cast on the way out, and an index out of
    /// range throws ArgumentOutOfRangeException.
    /// </summary>
    private ArrayList _oInitialization = new ArrayList();

    private ArrayList _oEventActionInfo = new ArrayList();

    private PhoneBook _oPhoneBook = null;

    private ModemInfo _oCaptiveModem = null;

    public ModemInfo()
    {
    }

    public ModemInfo(XmlElement el) : this()
    {
        this.readXML(el);
    }

    public virtual string Type
    {
        get => this._oType;
        set => this._oType = value;
    }

    public virtual string Device
    {
        get => this._oDevice;
        set => this._oDevice = value;
    }

    public virtual int? Speed
    {
        get => this._oSpeed;
        set => this._oSpeed = value;
    }

    public virtual bool? InvertDCD
    {
        get => this._oInvertDCD;
        set => this._oInvertDCD = value;
    }

    public virtual int InitializationSize
    {
        get
        {
            return this._oInitialization.Count;
        }
    }

    public virtual string getInitialization(int i)
    {
        return (string)this._oInitialization[i];
    }

    public virtual int EventActionSize
    {
        get
        {
            return this._oEventActionInfo.Count;
        }
    }

    public virtual EventActionInfo getEventAction(int i)
    {
        return (EventActionInfo)this._oEventActionInfo[i];
    }

    public virtual PhoneBook PhoneBook
    {
        get => this._oPhoneBook;
        set => this._oPhoneBook = value;
    }

    public virtual ModemInfo CaptiveModem
    {
        get => this._oCaptiveModem;
        set => this._oCaptiveModem = value;
    }

    /// <summary>
    /// Attributes that are present are copied; Initialization and EventActionInfo children are
    /// appended in document order; for PhoneBook and CaptiveModem the last child wins.
    /// </summary>
    public virtual void readXML(XmlElement el)
    {
        if (el.Attributes["type"] != null)
        {
            // An attribute's InnerText is its value, taken as written.
            this.Type = el.Attributes["type"].InnerText;
        }
        if (el.Attributes["device"] != null)
        {
            this.Device = el.Attributes["device"].InnerText;
        }
        if (el.Attributes["speed"] != null)
        {
            this.Speed = _TypeConverter.ParseInteger(el.Attributes["speed"].InnerText, "ModemInfo", "Speed");
        }
        if (el.Attributes["invertDCD"] != null)
        {
            this.InvertDCD = _TypeConverter.ParseBoolean(el.Attributes["invertDCD"].InnerText, "ModemInfo", "InvertDCD");
        }

        foreach (XmlNode node in el.ChildNodes)
        {
            // Text, whitespace and comment nodes are skipped. Elements with other names fall
            // through the switch and are ignored.
            if (node is not XmlElement child)
            {
                continue;
            }

            // Names are matched exactly, case and any prefix included, so an "initialization"
            // element is ignored.
            switch (child.Name)
            {
                case "Initialization":
                    // The element's whole text is kept, whitespace and nested text included, with
                    // nothing trimmed.
                    this._oInitialization.Add(child.InnerText);
                    break;
                case "EventActionInfo":
                    this._oEventActionInfo.Add(new EventActionInfo(child));
                    break;
                case "PhoneBook":
                    this.PhoneBook = new PhoneBook(child);
                    break;
                case "CaptiveModem":
                    // A CaptiveModem may hold its own CaptiveModem. Its absent attributes stay
                    // null rather than copying this modem's.
                    this.CaptiveModem = new ModemInfo(child);
                    break;
            }
        }
    }
}
