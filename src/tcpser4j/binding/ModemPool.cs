using System;
using System.Collections;
using System.Xml;

namespace TcpSerSharp.tcpser4j.binding;

/// <summary>
/// A pool of modems sharing one listening Line and the defaults of a TemplateModem.
/// </summary>
[Serializable]
public class ModemPool
{
    private Line _oLine = null;

    private ModemInfo _oTemplateModem = null;

    private ArrayList _oModem = new ArrayList();

    public ModemPool()
    {
    }

    public ModemPool(XmlElement el) : this()
    {
        this.readXML(el);
    }

    public virtual Line Line
    {
        get => this._oLine;
        set => this._oLine = value;
    }

    public virtual ModemInfo TemplateModem
    {
        get => this._oTemplateModem;
        set => this._oTemplateModem = value;
    }

    public virtual int ModemSize
    {
        get
        {
            return this._oModem.Count;
        }
    }

    public virtual ModemInfo getModem(int i)
    {
        return (ModemInfo)this._oModem[i];
    }

    /// <summary>
    /// Modem children are appended in document order; for Line and TemplateModem the last child
    /// wins.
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
                case "Line":
                    this.Line = new Line(child);
                    break;
                case "TemplateModem":
                    this.TemplateModem = new ModemInfo(child);
                    break;
                case "Modem":
                    this._oModem.Add(new ModemInfo(child));
                    break;
            }
        }
    }
}
