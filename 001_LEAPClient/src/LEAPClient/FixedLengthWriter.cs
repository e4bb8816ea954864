/*
 * Encodes values for FixedLengthReader onto an output stream. write sends one value, writeArray or
 * beginWriteArray plus writeArrayEntry send an array, and write(Stream) sends raw bytes. Each
 * value starts with a StatusCode header byte, and its body comes from the serializer that
 * SerializerFactory picks.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.IO.Compression;

namespace LEAPClient
{
    public class FixedLengthWriter
    {
	
        Stream output = null;
	
        public FixedLengthWriter(Stream output)
        {
            this.output = output;
        }
	
        public void write(Object obj)
        {
            output.WriteByte(StatusCode.isNotObjectArray);
            SerializerFactory.getSerializer(obj).serializer(output, obj);
        }
        /// <summary>
        /// A null stream is sent as a plain null value rather than under a stream header.
        /// </summary>
        public void write(Stream input)
        {
            if (input == null) write((Object)null);
            else
            {
                Utils.write(output, StatusCode.isStream);
                new StreamSerializer().serializer(output, input);
            }
        }
        /// <summary>
        /// Writes an array header and one entry per element; a null or empty objs still sends the
        /// header, which the reader reads back as null.
        /// </summary>
        public void writeArray(Object[] objs)
        {
            beginWriteArray();
            if(objs!=null)
                for (int i = 0; i < objs.Length;i++ )
                {
                    writeArrayEntry(objs[i]);
                }
		
        }
        /// <summary>
        /// After this, entries are added one at a time with writeArrayEntry; the array ends where
        /// the next header byte begins.
        /// </summary>
        public void beginWriteArray()
        {
            Utils.write(output,StatusCode.isObjectArray);
        }
        public void writeArrayEntry(Object obj)
        {
            output.WriteByte(StatusCode.isArrayEntry);
            SerializerFactory.getSerializer(obj).serializer(output, obj);
        }
	
        public void flush()
        {
            output.Flush();
        }
	
        public void finish()
        {
            flush();
        }
        /// <summary>
        /// HttpServiceClient.send relies on this close to finish the request body, flushing any
        /// gzip wrapper first.
        /// </summary>
        public void close()
        {
            finish();
            output.Close();
        }
    }
}
