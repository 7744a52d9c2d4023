using System;
using System.Collections;
using System.Xml;

namespace TcpSerSharp.tcpser4j.binding;

/// <summary>
/// A phone book: its Entry children, in document order.
/// </summary>
[Serializable]
public class PhoneBook
{
    private ArrayList _oEntry = new ArrayList();

    public PhoneBook()
    {
    }

    public PhoneBook(XmlElement el) : this()
    {
        this.readXML(el);
    }

    public virtual int EntrySize
    {
        get
        {
            return this._oEntry.Count;
        }
    }

    public virtual Entry getEntry(int i)
    {
        return (Entry)this._oEntry[i];
    }

    /// <summary>
    /// Each Entry child element is appended; other children are ignored.
    /// </summary>
    public virtual void readXML(XmlElement el)
    {
        foreach (XmlNode node in el.ChildNodes)
        {
            if (node is XmlElement child && child.Name == "Entry")
            {
                this._oEntry.Add(new Entry(child));
            }
        }
    }
}
