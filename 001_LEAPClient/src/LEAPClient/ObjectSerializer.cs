/*
 * Writes a non-null value as the isNotNull flag, a 4-byte big-endian byte count and UTF-8 text.
 * Strings and the listed numeric types are written as plain text and other objects as JSON, which
 * FixedLengthReader parses back with Json.NET.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using Newtonsoft.Json;

namespace LEAPClient
{
    public class ObjectSerializer:ISerializer
    {
	
	
        public void serializer(Stream output,Object obj)
        {
            output.WriteByte(StatusCode.isNotNull);
            String txt = null;
            // obj is never null here when called through SerializerFactory, which sends nulls to
            // NullSerializer.
            Type cls=obj.GetType();
            // Doubles and floats are written in the invariant culture, with a point as decimal
            // separator, whatever the machine's culture.
            if(cls==typeof(String)) txt=Convert.ToString(obj);
            else if (cls == typeof(Int32)) txt = Convert.ToString(obj);
            else if (cls==typeof(Double)) txt=Convert.ToString(obj, CultureInfo.InvariantCulture);
            else if (cls == typeof(Int64)) txt = Convert.ToString(obj);
            else if (cls == typeof(float)) txt = Convert.ToString(obj, CultureInfo.InvariantCulture);
            else if (cls == typeof(byte)) txt = Convert.ToString(obj);
            else if (cls == typeof(Int16)) txt = Convert.ToString(obj);
            else
            {
                txt = JsonConvert.SerializeObject( obj );
            }
            // The length prefix counts UTF-8 bytes, not characters: two characters that each take
            // three UTF-8 bytes give a prefix of 6.
            byte[] cs=UTF8Encoding.UTF8.GetBytes(txt);

            Utils.write(output, cs.Length);
            output.Write(cs, 0, cs.Length);
        }
	
    }
}
