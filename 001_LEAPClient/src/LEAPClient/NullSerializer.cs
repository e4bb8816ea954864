/*
 * Writes a null value as the single isNull flag byte with no length after it, which matches the
 * reader's null check before it reads a length.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace LEAPClient
{
    public  class NullSerializer:ISerializer
    {
	
	
        public void serializer(Stream output,Object obj)
        {
            output.WriteByte(StatusCode.isNull);
        }
    }
}
