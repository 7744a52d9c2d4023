/*
 * A type-safe enumeration of fourteen action names. Each name is one shared instance whose
 * ToString returns that name. valueOf maps a name to its instance through a table built from the
 * static fields.
 */
using System;
using System.Collections;

namespace TcpSerSharp.tcpser4j.binding;

[Serializable]
public class ActionList
{
    private const string sObjName = "ActionList";

    private string _sValue = null;

    /// <summary>
    /// The private constructor limits instances to the static fields below.
    /// </summary>
    private ActionList(String val)
    {
        _sValue = val;
    }

    private static Hashtable init()
    {
        var ht = new Hashtable();
            
        ht["ring"] = VALUE_ring;
        ht["cmd_mode"] = VALUE_cmd_mode;
        ht["data_mode"] = VALUE_data_mode;
        ht["off_hook"] = VALUE_off_hook;
        ht["on_hook"] = VALUE_on_hook;
        ht["pre_answer"] = VALUE_pre_answer;
        ht["answer"] = VALUE_answer;
        ht["pre_connect"] = VALUE_pre_connect;
        ht["connect"] = VALUE_connect;
        ht["dial"] = VALUE_dial;
        ht["busy"] = VALUE_busy;
        ht["no_answer"] = VALUE_no_answer;
        ht["hangup"] = VALUE_hangup;
        ht["inactivity"] = VALUE_inactivity;

        return ht;
    }
        
    override public String ToString()
    {
        return _sValue;
    }

    public static readonly ActionList VALUE_ring = new ActionList("ring");

    public static readonly ActionList VALUE_cmd_mode = new ActionList("cmd_mode");

    public static readonly ActionList VALUE_data_mode = new ActionList("data_mode");

    public static readonly ActionList VALUE_off_hook = new ActionList("off_hook");

    public static readonly ActionList VALUE_on_hook = new ActionList("on_hook");

    public static readonly ActionList VALUE_pre_answer = new ActionList("pre_answer");

    public static readonly ActionList VALUE_answer = new ActionList("answer");

    public static readonly ActionList VALUE_pre_connect = new ActionList("pre_connect");

    public static readonly ActionList VALUE_connect = new ActionList("connect");

    public static readonly ActionList VALUE_dial = new ActionList("dial");

    public static readonly ActionList VALUE_busy = new ActionList("busy");

    public static readonly ActionList VALUE_no_answer = new ActionList("no_answer");

    public static readonly ActionList VALUE_hangup = new ActionList("hangup");

    public static readonly ActionList VALUE_inactivity = new ActionList("inactivity");


    /// <summary>
    /// Must stay below the VALUE_ fields. Static initializers run in textual order, so if this
    /// moved above them, init would store fourteen nulls.
    /// </summary>
    private static Hashtable _memberTable = init();

    /// <summary>
    /// Lookup is exact and case-sensitive, and an unknown name gives null. Text that parses as an
    /// integer is normalised first, so "007" becomes "7", which matches no name and also yields
    /// null.
    /// </summary>
    public static ActionList valueOf(String type)
    {
        try
        {
            type = Int32.Parse(type).ToString();
        }
        catch (Exception)
        {
            // just continue
        }
        return (ActionList) _memberTable[type];
    }
        
    /// <summary>
    /// The order follows the hash table, not the declaration order.
    /// </summary>
    public virtual IEnumerator iterator()
    {
        return ((IEnumerable)_memberTable.Values).GetEnumerator();
    }
}
