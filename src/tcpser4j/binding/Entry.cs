/*
 * Holds one phone-book entry, a number and its value, read from and written to the number and
 * value attributes of an XML element.
 */
using System;
using System.Xml;

namespace TcpSerSharp.tcpser4j.binding;

[Serializable]
public class Entry
{
    private const string sObjName = "Entry";

    private string _oNumber = null;

    private string _oValue = null;

    public Entry()
    {
    }

    public Entry(XmlElement el) : this()
    {
        readXML(el);
    }

    public virtual String Number {
        get => _oNumber;
        set => _oNumber = value;
    }

    public virtual String Value {
        get => _oValue;
        set => _oValue = value;
    }

    public virtual bool validate()
    {
        return true;
    }

    /// <summary>
    /// Only attributes that are present are copied, so missing ones leave the current values
    /// untouched.
    /// </summary>
    public virtual void readXML(XmlElement el)
    {
        if (el.Attributes["number"] != null)
        {
            Number = el.Attributes["number"].InnerText;
        }

        if (el.Attributes["value"] != null)
        {
            Value = el.Attributes["value"].InnerText;
        }
    }

    public virtual XmlElement writeXML()
    {
        return writeXML(sObjName);
    }

    public virtual XmlElement writeXML(String name)
    {
        // Each call creates its own XmlDocument, so adding the element to another document needs
        // ImportNode first.
        var doc = new XmlDocument();
        XmlElement element = doc.CreateElement(name);
        if (Number != null)
            element.SetAttribute("number", Number);
        if (Value != null)
            element.SetAttribute("value", Value);

        return element;
    }
}
