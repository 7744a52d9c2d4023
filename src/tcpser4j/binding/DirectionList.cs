/*
 * A type-safe enumeration of the two directions, local and remote. valueOf looks them up as
 * ActionList.valueOf does: an exact match, or null when unknown.
 */
using System;
using System.Collections;

namespace TcpSerSharp.tcpser4j.binding;

[Serializable]
public class DirectionList
{
    private const string sObjName = "DirectionList";

    private string _sValue = null;

    private DirectionList(String val)
    {
        _sValue = val;
    }

    private static Hashtable init()

    {
        var ht = new Hashtable();
            
        ht["local"] = VALUE_local;
        ht["remote"] = VALUE_remote;

        return ht;
    }
        
    public override String ToString()
    {
        return _sValue;
    }

    public static readonly DirectionList VALUE_local = new DirectionList("local");

    public static readonly DirectionList VALUE_remote = new DirectionList("remote");


    /// <summary>
    /// Declared after VALUE_local and VALUE_remote, so both are set when init copies them into the
    /// table.
    /// </summary>
    private static Hashtable _memberTable = DirectionList.init();

    public static DirectionList valueOf(String type)
    {
        try
        {
            type = Int32.Parse(type).ToString();
        }
        catch (Exception)
        {
            // just continue
        }
        return (DirectionList) _memberTable[type];
    }
        
    /// <summary>
    /// The order is the hash table's.
    /// </summary>
    public virtual IEnumerator iterator()
    {
        return ((IEnumerable)_memberTable.Values).GetEnumerator();
    }
}
