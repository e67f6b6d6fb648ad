/*
 * Holds one tag value with its metadata, built from a BaseChannelInfo and updated through DoUpdate
 * or Reset. Every update runs InternalSetValue under a reentrant reader/writer lock. That step
 * stores the value, adopts its runtime type, decides whether the change passes the dead zone, and
 * calls ConvertValueType to refresh the cached double, float, int, bool and string views. Writes
 * from outside go the other way: setting Value only forwards the text to Env.Current.SetTagValue
 * and leaves the stored value as it is. Some getters read under the read lock, while others read
 * their fields directly.
 */
using System;
using System.Threading;

namespace WebScada
{
    public class BaseChannel
    {
          private ChannelStatusFlags m_status;
          private string m_name;
          /// <summary>
          /// Cached text form of the value, rebuilt by ConvertValueType on each update.
          /// </summary>
          private string m_strValue = "";
          private string m_strdefvalue = "";
          private string m_plugid = "";
          private Type m_type;
          private bool m_readOnly;
          private bool m_writeOnly;
          private DateTime m_modifyTime;
          private string m_unit;
          private string m_description;
          private double m_rangeMax;
          private double m_rangeMin;

          private DateTime m_valueUpdateTime;
          private object m_value;
          private object m_defaultValue;
          private double m_doubleValue;
          private float m_floatValue;
          private int m_int32Value;
          private bool m_boolValue;
          private int m_level;
          private int m_alarmstate;
          /// <summary>
          /// Numeric format string built by DigCount, such as "F2"; when it is empty, numbers use
          /// plain ToString.
          /// </summary>
          private string doubleFormat = "";
          private int m_digcount;
          private bool m_enablestore;
          /// <summary>
          /// 小于死区变化时数据库不存储
          /// </summary>
          protected double m_deadzone;
          /// <summary>
          /// The last value that passed the dead-zone test. Dead-zone comparisons are made against
          /// it rather than against the previous sample, so slow drift still registers once it adds
          /// up to the dead zone.
          /// </summary>
          private object lastUpdateValue;


          /// <summary>
          /// Guards the value, both timestamps and the double and string views. It is created with
          /// recursion support, so the same thread may enter it again while already holding it.
          /// </summary>
          readonly ReaderWriterLockSlim readwritelock =new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

          /// <summary>
          /// m_plugid and m_name are set before any default-value parsing so that FullId can appear
          /// in the error log. With no defValue, the default is "" for strings, the current time
          /// for DateTime, the zero value for other value types (0 for int), and null for reference
          /// types. With a null dataType the default stays null.
          /// </summary>
          public BaseChannel(BaseChannelInfo chinfo)
          {
              m_name = chinfo.name;
              m_readOnly = chinfo.readOnly;
              m_writeOnly = chinfo.writeOnly;
              m_plugid = chinfo.plugid;
              
              m_type = chinfo.dataType;
              // Assigned through the property so that the format string is built as well.
              DigCount = chinfo.digcount;
              m_unit = chinfo.unit;
              m_rangeMax = chinfo.rangeMax;
              m_rangeMin = chinfo.rangeMin;
              m_description = chinfo.description;
              m_level = chinfo.level;
              m_deadzone = chinfo.deadzone;
              m_strdefvalue = chinfo.defValue;
              m_enablestore = chinfo.enableStore;
              if (chinfo.dataType != null)
              {
                  m_type = chinfo.dataType;
                  if (String.IsNullOrEmpty(chinfo.defValue))
                  {
                      if (chinfo.dataType == typeof(String))
                      {
                          m_defaultValue = "";
                      }
                      else if (chinfo.dataType == typeof(DateTime))
                      {
                          m_defaultValue = DateTime.Now;
                      }
                      else
                      {
                          if (chinfo.dataType.IsValueType)
                          {
                              m_defaultValue = Activator.CreateInstance(chinfo.dataType);
                          }
                          else
                          {
                              m_defaultValue = null;
                          }
                      }
 
                  }
                  else
                  {
                      try
                      {
                          if (m_type == typeof(Boolean))
                          {
                              // Boolean defaults accept "0" and "1" because Convert.ChangeType
                              // parses only text such as "True" or "False" into a bool.
                              if (chinfo.defValue == "0")
                                  m_defaultValue = false;
                              else if (chinfo.defValue == "1")
                                  m_defaultValue = true;
                              else
                                  m_defaultValue = Convert.ChangeType(chinfo.defValue, m_type);
                          }
                          else
                              m_defaultValue = Convert.ChangeType(chinfo.defValue, m_type);
                      }
                      catch (Exception ex)
                      {
                          // A bad Boolean default falls back to false. For other types the error
                          // is logged and the default stays null, which requires Env.Current to be
                          // initialized at this point.
                          if (m_type == typeof(Boolean))
                          {
                              m_defaultValue = false;
                          }
                          else
                          {
                              Env.Current.Logger.LogError("ChannelInit", FullId + ":" + ex.Message);
                          }
                      
                      }
                  }
              }
              // The channel starts out holding its default, with the cached views filled from it,
              // both times at MinValue and status Unknown until the first update.
              m_value = m_defaultValue;
              ConvertValueType();
              m_modifyTime = DateTime.MinValue;
              m_valueUpdateTime = DateTime.MinValue;
              m_status = ChannelStatusFlags.Unknown;
          }
          public bool IsWriteOnly
          {
              get { return m_writeOnly; }
              set { m_writeOnly = value; }
          }
          public string Name
          {
              get { return m_name; }
          }
          public double RangeMin
          {
              get { return m_rangeMin; }
              set { m_rangeMin = value; }
          }
          public double RangeMax
          {
              get { return m_rangeMax; }
              set { m_rangeMax = value; }
          }
          public string Unit
          {
              get { return m_unit; }
              set { m_unit = value; }
          }
          /// <summary>
          /// A digit count of 2 gives the format "F2", so 3.14159 is shown as "3.14"; zero or a
          /// negative count turns formatting off. The cached string changes only on the next
          /// update.
          /// </summary>
          public int DigCount
          {
              get { return m_digcount; }
              set 
              { 
                  m_digcount = value;
                  if (m_digcount > 0)
                  {
                      doubleFormat = "F" + m_digcount.ToString();
                  }
                  else
                  {
                      doubleFormat = "";
                  }
              }
          }
          public int Level
          {
              get { return m_level; }
              set { m_level = value; }
          }

          public double DeadZone
          {
              get { return m_deadzone; }
              set { m_deadzone = value; }
          }

          public bool EnableStore
          {
              get { return m_enablestore; }
          }
          public string defaultValue
          {
              get { return m_strdefvalue; }
              set { m_strdefvalue = value; }
          }
          public string Description
          {
              get { return m_description; }
              set { m_description = value; }
          }
          /// <summary>
          /// Key used by Env for the channel map: plug id "sys" and name "Temp" give "sys.Temp",
          /// and an empty plug id gives ".Temp".
          /// </summary>
          public string FullId
          {
              get { return m_plugid + "." + m_name; }
          }
          public Type Type
          {
              get { return m_type; }
          }
          public bool IsReadOnly
          {
              get { return m_readOnly; }
          }
          public virtual Object Value
          {
              get
              {
                  Object obj = null;
                  readwritelock.EnterReadLock();
                  obj = m_value;
                  readwritelock.ExitReadLock();
                  return obj;
                  
              }
              // Read-only channels and null values are ignored. Otherwise the value is sent as
              // text to Env.Current.SetTagValue; the stored value and its views are not changed
              // here.
              set
              {
                  if (!IsReadOnly && value != null)
                  {
                      Env.Current.SetTagValue(FullId, value.ToString());
                  }
              }
          }




          /// <summary>
          /// 最后的数据更新时间
          /// </summary>
          public DateTime ModifyTime
          {
              get
              {
                  readwritelock.EnterReadLock();
                  DateTime temp = m_modifyTime;
                  readwritelock.ExitReadLock();
                  return temp;
              }
          }
          /// <summary>
          /// 获得数据更新的时间
          /// </summary>
          public DateTime ValueUpdateTime
          {
              get
              {
                  readwritelock.EnterReadLock();
                  DateTime temp = m_valueUpdateTime;
                  readwritelock.ExitReadLock();
                  return temp;

              }
          }

          /// <summary>
          /// Any flag other than Good or Bad maps to "Unknown".
          /// </summary>
          public string Status
          {
              get
              {
                  string str = "";
                  switch (StatusFlags)
                  {
                      case ChannelStatusFlags.Good:
                          str = "Good";
                          break;
                      case ChannelStatusFlags.Bad:
                          str = "Bad";
                          break;
                      case ChannelStatusFlags.Unknown:
                      default:
                          str = "Unknown";
                          break;
                  }
                  return str;
              }
          }
          public ChannelStatusFlags StatusFlags
          {
              get
              {
                  return this.m_status;
              }
              // Both timestamps move only when the status actually changes; setting the same
              // status again leaves them as they are.
              set
              {
                  readwritelock.EnterWriteLock();
                  if (m_status != value)
                  {
                      m_status = value;
                      m_modifyTime = DateTime.Now;
                      m_valueUpdateTime = m_modifyTime;
                  }
                  readwritelock.ExitWriteLock();
              }
          }
          public double doubleValue
          {
              get 
              {
                  readwritelock.EnterReadLock();
                  double temp = m_doubleValue;
                  readwritelock.ExitReadLock();
                  return temp;
              }
          }
          /// <summary>
          /// floatValue, boolValue and int32Value are read without the lock, unlike doubleValue and
          /// strValue.
          /// </summary>
          public float floatValue
          {
              get { return m_floatValue; }
          }
          public bool boolValue
          {
              get { return m_boolValue; }
          }
          public int int32Value
          {
              get { return m_int32Value; }
          }
          public string strValue
          {
              get 
              {
                  readwritelock.EnterReadLock();
                  string temp = m_strValue;
                  readwritelock.ExitReadLock();
                  return temp;

              }
          }

          #region "RetentiveOperation"

          /// <summary>
          /// 重新设置为默认值
          /// </summary>
          public void Reset()
          {
              // Uses the current time and Unknown status; the value and its type go back to the
              // default.
              InternalSetValue(m_defaultValue, DateTime.Now, ChannelStatusFlags.Unknown);
          }
          #endregion
         
          public string PlugId
          {
              get
              {
                  return m_plugid;
              }
          }
          
          #region Helper Methods
          /// <summary>
          /// m_modifyTime moves on every call, but m_valueUpdateTime moves only when the value
          /// passes the change test or the status changes. A null value restores the default and
          /// forces Unknown status, but it is not counted as a status change.
          /// </summary>
          protected void InternalSetValue(Object value, DateTime externalTime, ChannelStatusFlags status)
          {
              bool hasValueChange = false;
              bool hasStateChange = false;
              readwritelock.EnterWriteLock();
              old = m_value;
              if (value != null)
              {
                  
                  
                  // The channel type follows the runtime type of each new value, so an int channel
                  // fed a double becomes a double channel from then on.
                  if (m_type != value.GetType())
                  {
                      m_type = value.GetType();
                  }
                  m_value = value;
                  
                  

                  if (m_status != status)
                  {
                      m_status = status;
                      hasStateChange = true;
                  }
              }
              else
              {
                  m_value = m_defaultValue;
                  
                  // When the default is null or Type is object, the type is left unchanged.
                  if (m_defaultValue != null && Type != typeof(object))
                  {
                      m_type = m_defaultValue.GetType();
                  }
                  m_status = ChannelStatusFlags.Unknown;
              }

              
              m_modifyTime = externalTime;
              // On the first update the old value is null, so it always counts as a change.
              if (old != null)
              {
                  // Without a dead zone the else branch compares boxed values with Equals, which
                  // also compares their types, so int 5 followed by double 5.0 counts as a change.
                  bool numberval = IsNumber(m_type);
                  ConvertValueType();

                  // Dead-zone filtering applies only to a positive dead zone and the numeric types
                  // listed in IsNumber. Example with dead zone 0.5 and a last passed value of
                  // 10.0: 10.3 differs by 0.3 and is not a change, while 10.6 differs by 0.6 and
                  // becomes the new last passed value.
                  if (m_deadzone > 0 && numberval!=false)
                  {
                      try
                      {
                          if (lastUpdateValue != null)
                          {
                              // Convert.ChangeType returns a boxed double, so the cast unboxes it.
                              // A conversion error is caught below and leaves hasValueChange
                              // false.
                              double d_old =(double)Convert.ChangeType(lastUpdateValue, typeof(double));
                              if (Math.Abs(d_old - m_doubleValue) >= Math.Abs(m_deadzone))
                              {
                                  hasValueChange = true;
                                  lastUpdateValue = m_value;

                              }
                          }
                          else
                          {
                              // The first value to reach the dead-zone test always counts as a
                              // change and becomes the reference point.
                              lastUpdateValue = m_value;
                              hasValueChange = true;
                          }
                      }
                      catch
                      {

                      }
                  }
                  else
                  {
                      //real-time
                      hasValueChange = !old.Equals(m_value);
                  }
              }
              else
              {
                  ConvertValueType();
                  hasValueChange = true;
              }
              



              if (hasValueChange || hasStateChange)
              {
                  m_valueUpdateTime = externalTime;
              }
              readwritelock.ExitWriteLock();

          }
          /// <summary>
          /// Previous value captured by the latest InternalSetValue call; it is written and read
          /// only while holding the write lock.
          /// </summary>
          private object old;
          /// <summary>
          /// 重新设置数值
          /// </summary>
          /// <param name="value"></param>
          public void DoUpdate(Object value)
          {
              InternalSetValue(value, DateTime.Now, ChannelStatusFlags.Good);
          }
          /// <summary>
          /// 用于更新数据状态同时带扩展数据告警字段，当插件更改为其他状态时，设置为0
          /// </summary>
          /// <param name="value">数值</param>
          /// <param name="externalTime">时间</param>
          /// <param name="status">状态</param>
          /// <param name="alarm">告警状态</param>
          public void DoUpdate(Object value, DateTime externalTime, ChannelStatusFlags status, int alarm)
          {
              // The alarm state is stored before the lock is taken, so readers may see it before
              // they see the new value.
              m_alarmstate = alarm;
              InternalSetValue(value, externalTime, status);
          }
          /// <summary>
          /// Writes all the cached views, so it must run under the write lock or before the channel
          /// is shared. Values that are neither Boolean nor numeric refresh only the string view;
          /// the other views keep their previous contents.
          /// </summary>
          private void ConvertValueType()
          {
              if (m_value != null)
              {
                  Type t=m_value.GetType();
                  if (t == typeof(Boolean))
                  {
                      m_boolValue = ((Boolean)m_value);
                      m_doubleValue = m_boolValue ? 1.0 : 0.0;
                      m_floatValue = m_boolValue ? 1.0f : 0.0f;
                      m_int32Value=m_boolValue ? 1:0;
                      m_strValue = m_boolValue ? "1" : "0";

                  }
                  else if (IsNumber(t))
                  {
                      try
                      {
                          // A conversion error is swallowed, which can leave the views partly
                          // updated.
                          m_doubleValue = (double)Convert.ChangeType(m_value, typeof(double));

                          // The int and float views change only when the value lies strictly
                          // inside their range; otherwise they keep their previous value.
                          // Convert.ChangeType to Int32 rounds to the nearest even integer, so 2.5
                          // gives 2 and 3.5 gives 4.
                          if (m_doubleValue < Int32.MaxValue && m_doubleValue > Int32.MinValue)
                          {
                              m_int32Value = (Int32)Convert.ChangeType(m_value, typeof(Int32));
                          }
                          // Zero and negative numbers give false.
                          m_boolValue = (m_doubleValue > 0) ? true : false;
                          if (m_doubleValue < Single.MaxValue && m_doubleValue > Single.MinValue)
                          {
                              m_floatValue = (float)Convert.ChangeType(m_value, typeof(float));
                          }
                          // Float values format their float view, and all other numbers format
                          // their double view; an int 7 with two digits shows as "7.00".
                          if (m_digcount > 0)
                          {
                              if (t == typeof(float))
                              {
                                  m_strValue = m_floatValue.ToString(doubleFormat);
                              }
                              else if (t == typeof(double))
                              {
                                  m_strValue = m_doubleValue.ToString(doubleFormat);
                              }
                              else
                              {
                                  m_strValue = m_doubleValue.ToString(doubleFormat);
                              }
                          }
                          else
                          {
                              m_strValue = m_value.ToString();
                          }
                          
 
                      }
                      catch (Exception)
                      {
                          
                      }
                  }
                  else
                  {
                      m_strValue = m_value.ToString();
                  }
              }
          }
          #endregion

          #region "AlarmState"
          /// <summary>
          /// 对应的报警状态
          /// </summary>
          public int AlarmState
          {
              get
              {
                  return m_alarmstate;
              }
              set
              {
                  m_alarmstate = value;
              }
          }
          #endregion



          public override string ToString()
          {
              return FullId;
          }
          /// <summary>
          /// Covers the eleven built-in numeric types; bool, char and enum types do not count as
          /// numbers here.
          /// </summary>
          public static bool IsNumber(Type value)
          {
              return value == typeof(byte)
                  || value == typeof(short)
                  || value == typeof(int)
                  || value == typeof(long)
                  || value == typeof(sbyte)
                  || value == typeof(ushort)
                  || value == typeof(uint)
                  || value == typeof(ulong)
                  || value == typeof(decimal)
                  || value == typeof(double)
                  || value == typeof(float);
          }
          /// <summary>
          /// 对数据存储类型的判定
          /// </summary>
          /// <param name="value"></param>
          /// <returns></returns>
          public static bool CanStore(Type value)
          {
              // The same types as IsNumber, plus bool.
              return value == typeof(bool)
                  || value == typeof(byte)
                  || value == typeof(short)
                  || value == typeof(int)
                  || value == typeof(long)
                  || value == typeof(sbyte)
                  || value == typeof(ushort)
                  || value == typeof(uint)
                  || value == typeof(ulong)
                  || value == typeof(decimal)
                  || value == typeof(double)
                  || value == typeof(float);
          }
      
    }
}
