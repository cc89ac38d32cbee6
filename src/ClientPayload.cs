using System;
using UnityEngine;

/// <summary>
/// Ease of JSON data mapping for the easier payload transmit and receive in a real-time connection
/// </summary>
[Serializable]
public class ClientPayload
{
	public string name; public ClientPayload_ActionParameter[] p;
}

/// <summary>
/// The parameter that being sent to the server to imply or to extend the request purpose
/// </summary>
[Serializable]
public class ClientPayload_ActionParameter
{
	public string name; public string type; public int vali; public string vals;
}

/// <summary>
/// Builds the action message sent to the server from up to two parameters, each carrying its name
/// and type.
/// </summary>
public static class ClientPayloadHelper
{
    /// <summary>
    /// A standard request, commonly use this functionality to request or to do an action with the server.
    /// e.g. ClientPayloadHelper.Create("action_name", param1, "param1_name", param2, "param2_name")
    /// </summary>
    public static ClientPayload Create(string actionName, object param1 = null, string param1_name = "", object param2 = null, string param2_name = "")
    {
        ClientPayload payload = new ClientPayload();
        payload.name = actionName;
        // A null param1 sends no parameter array even if param2 is set.
        if (param1 != null)
        {
            if (param2 == null)
                payload.p = new ClientPayload_ActionParameter[1];
            else
                payload.p = new ClientPayload_ActionParameter[2];
            for (int i = 0; i < payload.p.Length; i++)
                payload.p[i] = new ClientPayload_ActionParameter();

            //int
            if (param1.GetType() == typeof(int))
            {
                payload.p[0].name = param1_name;
                payload.p[0].vali = (int)param1;
                payload.p[0].type = "integer";
            }
            //string
            else if (param1.GetType() == typeof(string))
            {
                payload.p[0].name = param1_name;
                payload.p[0].vals = (string)param1;
                payload.p[0].type = "string";
            }
            //int
            if (param2 != null && param2.GetType() == typeof(int))
            {
                payload.p[1].name = param2_name;
                payload.p[1].vali = (int)param2;
                payload.p[1].type = "integer";
            }
            //string
            else if (param2 != null && param2.GetType() == typeof(string))
            {
                payload.p[1].name = param2_name;
                payload.p[1].vals = (string)param2;
                payload.p[1].type = "string";
            }
        }
        return payload;
    }
}
