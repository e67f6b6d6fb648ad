/*
 * Keeps an in-memory alarm list that is replaced as a whole from a JSON array. It serves the list
 * back as JSON pages limited by count and area, and handles acknowledgements by id. Update and
 * GetAlarms guard the list with one lock object, while acknowledged ids live in a second list with
 * its own lock. Ack takes the id lock and then the list lock, so any new code that holds both
 * should take them in that order. Acknowledging removes alarms whose state is "Normal" and marks
 * the others as acknowledged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace WebScada
{
    /// <summary>
    /// One alarm record as deserialized from the JSON given to Update; the field names must match
    /// the JSON keys for JavaScriptSerializer to fill them.
    /// </summary>
    class Alarm
    {
        public string name;
        public string desc;
        public string stime;
        public string etime;
        public string value;
        public string state;
        /// <summary>
        /// Changed from 0 to 1 by Ack for alarms that are not in the "Normal" state.
        /// </summary>
        public int ack;
        public int area;
        public int id;
 
    }
    /// <summary>
    /// Shape serialized by GetAlarms: the number of alarms returned and the alarms themselves.
    /// </summary>
    class AlarmsJson
    {
        public int count;
        public Alarm[] values;
    }
    public class AlarmManager
    {
        object syn = new object();
        List<Alarm> alarms = new List<Alarm>();
        JavaScriptSerializer jar = new JavaScriptSerializer();

        List<int>  AckIDs=new List<int>();

        public AlarmManager()
        {
            
        }
        /// <summary>
        /// A null or empty string, or JSON that fails to deserialize, leaves the current list
        /// untouched, because the list is cleared only after Deserialize succeeds. An empty array
        /// empties the list.
        /// </summary>
        public void  Update(string  json)
        {
            Alarm[] temp;
            lock (syn)
            {
                if (!String.IsNullOrEmpty(json))
                {
                    try
                    {
                        temp = jar.Deserialize<Alarm[]>(json);
                        alarms.Clear();
                        if (temp.Length > 0)
                        {
                            alarms.AddRange(temp);
                        }
                    }
                    catch
                    {
                    }
 
                }
            }
        }
        /// <summary>
        /// Walks the list in stored order and stops once count alarms are taken; an area of 0 or
        /// below means every area. The limit is checked after each alarm, so with count 0 and area
        /// 0 the first alarm is still returned.
        /// </summary>
        public string GetAlarms(int count=5,int area=0)
        {
            AlarmsJson temp=new AlarmsJson();
            List<Alarm> outvalues;
            lock (syn)
            {
                outvalues = new List<Alarm>();
                foreach (Alarm _alarm in alarms)
                {
                    if (area > 0)
                    {
                        if (_alarm.area == area)
                        {
                            outvalues.Add(_alarm);
                        }
                    }
                    else
                    {
                        outvalues.Add(_alarm);
                    }
                    if (outvalues.Count >= count)
                    {
                        break;
                    }
                }

                temp.count =outvalues.Count;
                temp.values = outvalues.ToArray();
            
            
            }
            return jar.Serialize(temp);
        
        }

        /// <summary>
        /// Id 0 applies to every alarm; it first clears the recorded ids and then records 0 itself.
        /// A positive id stops at the first alarm with that id. Example: Ack(7) removes alarm 7 if
        /// its state is "Normal", and otherwise sets its ack to 1.
        /// </summary>
        public void Ack(int id=0)
        {
            lock (AckIDs)
            {
                if (id == 0)
                {
                    AckIDs.Clear();
                }
                if (!AckIDs.Contains(id))
                {
                    AckIDs.Add(id);
                }

                lock (syn)
                {
                    List<Alarm> removesValues = new List<Alarm>();
                    foreach (Alarm _alarm in alarms)
                    {
                        if (_alarm.state == "Normal")
                        {
                            if (_alarm.id == id||id==0)
                            {
                                removesValues.Add(_alarm);
                                if (id > 0)
                                {
                                    break;
                                }
                            
                            }
                        }
                        else
                        {
                            if (_alarm.id == id||id==0)
                            {
                                if (_alarm.ack == 0)
                                {
                                    _alarm.ack = 1;//被确认
                                }
                                if (id > 0)
                                {
                                    break;
                                }
                                
                            }
                        
                        }
                    }
                    // Removal happens after the loop because removing from a List while
                    // enumerating it with foreach throws.
                    foreach (Alarm _alarm1 in removesValues)
                    {
                        alarms.Remove(_alarm1);
                    }

                
                
                }
            
            }


            
        
        }
        public int AckCount
        {
            get
            {
                int i = 0;
                lock (AckIDs)
                {
                    i = AckIDs.Count;
                }
                return i;
            }

        }
        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while Ack keeps adding
        /// ids.
        /// </summary>
        public int[] Ackids
        {
            get
            {
                List<int> temp = null;
                lock (AckIDs)
                {
                    temp = new List<int>(AckIDs);
                }
                return temp.ToArray();
            }
        
        }
        public void ClearAckIDs()
        {
            lock (AckIDs)
            {
                AckIDs.Clear();
            }
        }
     
    }
}
