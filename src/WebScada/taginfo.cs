/*
 * Plain data shapes serialized with JavaScriptSerializer, whose public fields become JSON members.
 * IOClient queues WriteChannelPack entries, turns each one into an IOSetValuePack and sends them
 * inside an IOServerPack. The other classes describe a tag table, single tag values, and a request
 * carrying credentials and up to six parameters.
 */
namespace WebScada
{
    using System.Web;

    class WriteChannelPack
    {
        public string Command;
        public string Name;
        public string Value;
    }

    /// <summary>
    /// Fields default to empty strings and 0, so unused parameters serialize as "" rather than
    /// null; a login fills param1 to param3, and a write fills only param1.
    /// </summary>
    class IOServerPack
    {
        public string packtype = "";
        public int paramcount = 0;
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        public string param5 = "";
    }

    class IOSetValuePack
    {
        public string command;
        public string tagname;
        public string strvalue;
    }

    class TagsTable
    {
        public int total;
        public string login = "1";
        public string time = "";
        public TagValue[] rows;
    }

    class TagValue
    {
        public string id = "";
        public string unit = "";
        public string value = "";
        public string time = "";
        public string desc = "";
        public string type = "";
        public int status = 0;
        public int alarm = 0;
    }

    class DataService_ReceiveData
    {
        public int paramcount = 0;
        public string username = "";
        public string pwd = "";
        public string command = "";
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        public string param5 = "";
        public string param6 = "";
    }
}
