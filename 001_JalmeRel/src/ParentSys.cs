/*
 * Converts loosely typed values, such as fields read from a data record, into typed values without
 * throwing. Each single-argument overload forwards to its two-argument form with a fixed fallback:
 * MinValue for numbers and dates, null for strings and byte arrays, and false for booleans. The
 * two-argument forms return the fallback for null or DBNull. Otherwise they convert the value's
 * ToString() text and turn any exception into the fallback. TextToBytes encodes text for the
 * derived printer class.
 */
using System;
using System.Text;

namespace JalmeRel
{
    /// <summary>
    /// 父類別共同方法
    /// </summary>
    public class ParentSys
    {
        /// <summary>
        /// 轉換為Int32數值
        /// </summary>
        /// <param name="Value">Object物件</param>
        public static int ToInt32(object Value)
        {
            // Int32.MinValue is the failure sentinel, so a caller cannot tell a failed conversion
            // from a real -2147483648.
            return ToInt32(Value, Int32.MinValue);
        }

        public static long ToInt64(object Value)
        {
            // Same pattern as ToInt32, with Int64.MinValue as the failure sentinel.
            return ToInt64(Value, Int64.MinValue);
        }

        /// <summary>
        /// 轉換為Double數值
        /// </summary>
        /// <param name="Value">Object物件</param>
        public static double ToDouble(object Value)
        {
            return ToDouble(Value, Double.MinValue);
        }

        /// <summary>
        /// 轉換為DateTime數值
        /// </summary>
        /// <param name="Value">Object物件</param>
        public static DateTime ToDateTime(object Value)
        {
            // DateTime.MinValue stands for both a missing value and an unparseable one.
            return ToDateTime(Value, DateTime.MinValue);
        }

        /// <summary>
        /// 轉換為字串
        /// </summary>
        /// <param name="Value">Object物件</param>
        public static String ToString(object Value)
        {
            // A null fallback means null or DBNull input yields null, not an empty string.
            return ToString(Value, null);
        }

        /// <summary>
        /// 轉換為是或否
        /// </summary>
        /// <param name="Value">Object物件</param>
        public static Boolean ToBoolean(object Value)
        {
            // false is also the failure result, so a failed parse looks the same as a stored
            // false.
            return ToBoolean(Value, false);
        }

        /// <summary>
        /// 轉換為Int32數值
        /// </summary>
        /// <param name="Value">Object物件</param>
        /// <param name="Default">發生例外時回傳的預設值</param>
        public static Int32 ToInt32(Object Value, Int32 Default)
        {
            try {
                // Every value is converted through its text form. A boxed 3.0 becomes "3" and
                // parses, but 3.5 or "3000000000" makes Int32.Parse throw, and the catch returns
                // Default.
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                    return (Int32.Parse(Value.ToString()));
            } catch {
                return Default;
            }
        }

        public static Int64 ToInt64(Object Value, Int64 Default)
        {
            try
            {
                // Text with a decimal point or outside the Int64 range throws inside Parse and
                // falls through to Default.
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                    return (Int64.Parse(Value.ToString()));
            }
            catch
            {
                return Default;
            }
        }

        /// <summary>
        /// 轉換為Double數值
        /// </summary>
        /// <param name="Value">Object物件</param>
        /// <param name="Default">發生例外時回傳的預設值</param>
        public static Double ToDouble(Object Value, Double Default)
        {
            try {
                // Double.Parse(string) uses the current thread culture, so the decimal separator
                // it accepts depends on that culture.
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                    return (Double.Parse(Value.ToString()));
            } catch {
                return Default;
            }
        }

        /// <summary>
        /// 轉換為DateTime數值
        /// </summary>
        /// <param name="Value">Object物件</param>
        /// <param name="Default">發生例外時回傳的預設值</param>
        public static DateTime ToDateTime(Object Value, DateTime Default)
        {
            try {
                // DateTime.Parse also reads the text with the current culture's date formats.
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                    return (DateTime.Parse(Value.ToString()));
            } catch {
                return Default;
            }
        }

        /// <summary>
        /// 轉換為DateTimeOffset數值
        /// </summary>
        /// <param name="Value">Object物件</param>
        /// <param name="Default">發生例外時回傳的預設值</param>
        public static DateTimeOffset ToDateTimeOffset(Object Value, DateTimeOffset Default)
        {
            try
            {
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                {
                    DateTimeOffset result = Default;
                    // TryParse reports failure by returning false rather than throwing, so the
                    // catch only guards the ToString() call.
                    if (DateTimeOffset.TryParse(Value.ToString(), out result))
                        return result;
                    else
                        return Default;
                }
            }
            catch
            {
                return Default;
            }
        }

        public static DateTimeOffset? ToDateTimeOffset(Object Value, DateTimeOffset? Default)
        {
            try
            {
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                {
                    // This overload can return null as its fallback; TryParse overwrites the
                    // MinValue seed whether or not parsing succeeds.
                    DateTimeOffset result = DateTimeOffset.MinValue;
                    if (DateTimeOffset.TryParse(Value.ToString(), out result))
                        return result;
                    else
                        return Default;
                }
            }
            catch
            {
                return Default;
            }
        }

        /// <summary>
        /// 轉換為字串
        /// </summary>
        /// <param name="Value">Object物件</param>
        /// <param name="Default">發生例外時回傳的預設值</param>
        public static String ToString(Object Value, String Default)
        {
            try {
                // There is no validation here: any non-null object returns its own ToString(), so
                // an int 5 gives "5".
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                    return Value.ToString();
            } catch {
                return Default;
            }
        }

        /// <summary>
        /// 轉換為是或否
        /// </summary>
        /// <param name="Value">Object物件</param>
        /// <param name="Default">發生例外時回傳的預設值</param>
        public static Boolean ToBoolean(Object Value, Boolean Default)
        {
            try {
                // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding
                // whitespace, so "1" or "Y" return Default.
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                    return (Boolean.Parse(Value.ToString()));
            } catch {
                return Default;
            }
        }

        public static Byte[] ToBytes(object Value)
        {
            return ToBytes(Value, null);
        }

        public static Byte[] ToBytes(object Value, Byte[] Default)
        {
            try
            {
                // Only a real byte[] passes the cast. Anything else, such as a string, throws
                // InvalidCastException and yields Default. The cast returns the same array
                // instance, not a copy.
                if ((Value == null) || Convert.IsDBNull(Value))
                    return Default;
                else
                    return (Byte[])Value;
            }
            catch
            {
                return Default;
            }
        }

        public static byte[] TextToBytes(string text, Encoding encoding)
        {
            // Null text yields an empty array rather than null, so callers such as the printer can
            // read Length without checking.
            if (text == null) { 
                return new byte[] { };   
            }            
            else 
            { 
                return encoding.GetBytes(text); 
            }
        }
    }
}
