using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace LEAPClient
{
    /// <summary>
    /// Writes the isNotNull marker, a 4-byte big-endian length, and UTF-8 text. Primitives use
    /// Convert.ToString and everything else uses JSON.
    /// </summary>
    public class ObjectSerializer:ISerializer
    {
	
	
        public void serializer(Stream output,Object obj)
        {
            output.WriteByte(StatusCode.isNotNull);
            String txt = null;
            Type cls=obj.GetType();
            // Convert.ToString uses the current culture, so a double may be written with a comma
            // as decimal separator.
            if(cls==typeof(String)) txt=Convert.ToString(obj);
            else if (cls == typeof(Int32)) txt = Convert.ToString(obj);
            else if (cls==typeof(Double)) txt=Convert.ToString(obj);
            else if (cls == typeof(Int64)) txt = Convert.ToString(obj);
            else if (cls == typeof(float)) txt = Convert.ToString(obj);
            else if (cls == typeof(byte)) txt = Convert.ToString(obj);
            else if (cls == typeof(Int16)) txt = Convert.ToString(obj);
            else
            {
                txt = JsonConvert.SerializeObject( obj );
            }
            byte[] cs=UTF8Encoding.UTF8.GetBytes(txt);

            Utils.write(output, cs.Length);
            output.Write(cs, 0, cs.Length);
        }
	
    }
}
