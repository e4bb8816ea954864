/*
 * Copies a seekable stream into the output as the body of a stream value, after FixedLengthWriter
 * has written the isStream header.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace LEAPClient
{
    /// <summary>
    /// Writes isNotNull, the stream length, and then the bytes from the start. It needs a seekable
    /// input because it reads Length, and it always closes input.
    /// </summary>
    public class StreamSerializer
    {
	
	
        public void serializer(Stream output, Object obj)
        {
		
            Utils.write(output, StatusCode.isNotNull);
			
		
            Stream input = (Stream) obj;
            // Length is cast to int so it fits the 4-byte prefix that FixedLengthReader reads.
            int len = (int)input.Length;
            input.Position = 0;
            Utils.write(output, len);			
            if (len > 0)
            {
                int b = 0;
                int readed = 0;
                int left = len;
			
                // Each Read asks for at most 1024 bytes and no more than remain, so a 2500-byte
                // stream goes out as 1024, 1024 and 452.
                int buffersize=1024;
                if(buffersize>len) buffersize=len;
                byte[] sbr=new byte[1024];
                try{
                while ((b = input.Read(sbr, 0, buffersize)) > -1)
                {
                    // A zero-byte Read waits 1 ms and tries again instead of ending the copy.
                    if (b == 0) {
                        Thread.Sleep(1);
                    }else{
                    output.Write(sbr, 0, b);
                    readed = readed + b;
                    if (readed == len)
                    {
                        break;
                    }
                    left = len - readed;
				
                    if(left<buffersize) buffersize=left;
                    // Flushing after each chunk pushes the data through any wrapping streams as it
                    // is copied.
                    output.Flush();
                    }
                }
                 
                }finally{
                    if(input!=null){
                        input.Close();
                    }
                }
            }
            else input.Close();
		
        }
    }
}
