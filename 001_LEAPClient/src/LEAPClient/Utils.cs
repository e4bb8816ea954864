/*
 * Low-level writers for the wire format's single bytes and 4-byte integers.
 */
using System.IO;
using Newtonsoft.Json;

namespace LEAPClient
{
    public class Utils
    {
	
        public static  void write(Stream output,byte b){
            output.WriteByte(b);
		
        }
	
        /// <summary>
        /// Writes u as 4 bytes, most significant first: 258 becomes 0, 0, 1, 2, which
        /// FixedLengthReader.makeInt turns back into 258; a negative value keeps its
        /// two's-complement bits.
        /// </summary>
        public static  void write(Stream output, int u)
        {
            byte[] cs=new byte[4];
            cs[0]=(byte)(u>>24);
            cs[1]=(byte)(u>>16);
            cs[2]=(byte)(u>>8);
            cs[3]=(byte)u;
            output.Write(cs, 0, 4);
        }

    }
}
