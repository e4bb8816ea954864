/*
 * Decodes the tagged, length-prefixed byte format that FixedLengthWriter produces, reading single
 * values, arrays of entries and raw byte streams from one input stream in order. The reader keeps
 * a one-byte lookahead. The header of the next value is read lazily on the first call. Each read
 * method consumes its value and then reads the following header in a finally block, so header,
 * _hasNext, _hasNextArrayEntry and isInArray describe what comes next. Payloads are UTF-8 text:
 * strings are returned as they are, byte arrays raw, and other types through Json.NET. When input
 * runs out the reader is marked over instead of throwing, and later reads return null or a zero
 * default.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Collections;
using Newtonsoft.Json;

namespace LEAPClient
{
    public  class FixedLengthReader
    {
        /// <summary>
        /// Source of all bytes; close() closes it.
        /// </summary>
        Stream input = null;
        /// <summary>
        /// Last header byte read; hasNext compares it against the StatusCode values.
        /// </summary>
        int header;
        bool isInArray = false;
        bool _hasNext = false;
        bool _hasNextArrayEntry = false;
        /// <summary>
        /// True until the first header has been read; each public entry point checks it, so the
        /// first header is fetched on demand.
        /// </summary>
        bool isFirst = true;
        /// <summary>
        /// Set when input runs out or a negative length arrives, and never cleared, so a finished
        /// reader stays finished.
        /// </summary>
        bool over = false;

        /// <summary>
        /// Results of hasNext; TYPE_OBJECT means a single value and TYPE_ARRAY an array of entries.
        /// </summary>
        public static int TYPE_STREAM=4;
        public static int TYPE_ARRAYENTRY=3;
        public static int TYPE_ARRAY=2;
        public static int TYPE_OBJECT=1;
        public static int TYPE_NONE=0;

        public FixedLengthReader(Stream input)
        {
            this.input = input;
            
        }

        /// <summary>
        /// Fills data with up to length bytes, asking the stream for at most 1024 at a time and
        /// shrinking the last request to what is left, so a length of 3000 is read as 1024, 1024
        /// and 952. The return value is the count actually read, which falls short of length only
        /// when the stream ends; data must hold at least length bytes.
        /// </summary>
        public static  int read(Stream input,byte[] data,int length){
            int b=-1;
            int readed = 0;
    
            int buffersize=1024;
            if(buffersize>length) buffersize=length;				
            int left=length;
            int offset=0;	
            while((b=input.Read(data, offset, buffersize))>-1){
                // A zero-byte Read is followed by a single ReadByte: -1 ends the loop, and any
                // other value is stored and counted as one byte read.
                if(b==0) {
                    int hv=input.ReadByte();
                    if(hv==-1){
                        break;
                    
                    }else{
                    data[offset]=(byte)hv;
                    b=1;
                    }
                }
                readed=readed+b;	
                offset=offset+b;
				
                if(readed==length){
                    break;
                }
			
                left=length-readed;
                if(left<buffersize) buffersize=left;
            }
            return readed;
        }
		
        /// <summary>
        /// Sets the lookahead state from a header byte that has already been read, either freshly
        /// from the stream or by an array loop that consumed the byte after its last entry. Any
        /// byte other than an array entry, plain value, array or stream header leaves _hasNext
        /// false, so hasNext reports TYPE_NONE even though over is not set.
        /// </summary>
        bool readHeader(int _header)
        {
            // Once over, the old header is left in place and nothing more is reported.
            if (over) return false;
            _hasNext = false;
            _hasNextArrayEntry = false;
            isFirst = false;
            isInArray = false;
            header = _header;
			
            _hasNext = header == StatusCode.isArrayEntry || header == StatusCode.isNotObjectArray 
                || header == StatusCode.isObjectArray || header == StatusCode.isStream;
            if (_hasNext)
            {
                if (header == StatusCode.isNotObjectArray) isInArray = false;
                else if (header == StatusCode.isObjectArray || header == StatusCode.isArrayEntry)
                {
                    isInArray = true;
                }
                else isInArray = false;

                if (isInArray)
                {
                    // Only an isArrayEntry byte sets _hasNextArrayEntry; an array header leaves it
                    // false.
                    _hasNextArrayEntry = header == StatusCode.isArrayEntry;
                }
               
            }
            return _hasNext;
        }

        /// <summary>
        /// Reads the next header byte from the stream; end of input sets over and reports that
        /// there is no next value.
        /// </summary>
        bool readHeader()
        {
            if (over) return false;
            _hasNext = false;
            _hasNextArrayEntry = false;
            isFirst = false;
            isInArray = false;
            header = readByte();
            if (header == -1)
            {
                setOver();
                return false;
            }
            else return readHeader(header);
        }

        /// <summary>
        /// Returns the next byte as 0 to 255, or -1 after setting over when the stream has ended.
        /// </summary>
        int readByte()
        {
            byte[] ints = new byte[1];
            int i= read(input, ints, 1);
            if (i < 1)
            {
                setOver();
                return -1;
            }else
                return ints[0];
        }

        /// <summary>
        /// Up to 1024 bytes are read straight into an array of the declared size. Larger lengths
        /// are read 1024 at a time into a MemoryStream, so the buffer grows only with bytes that
        /// actually arrive. If fewer than length bytes come, over is set and the partial data is
        /// returned: on the small path the array keeps its declared size with zero bytes past the
        /// data, on the large path it is only as long as what was read.
        /// </summary>
        byte[] readBytes(int length)
        {
            // A negative length ends reading and yields an empty array.
            if (length < 0) // protocol error
            {
                setOver();
                return new byte[0]; // don't throw exception
            }
            byte[] cs;
            int readed;
            if (length <= 1024)
            {
                cs = new byte[length];
                readed = read(input, cs, length);
            }
            else
            {
                // grow with the data actually received
                MemoryStream ms = new MemoryStream();
                byte[] buf = new byte[1024];
                readed = 0;
                while (readed < length)
                {
                    int n = read(input, buf, Math.Min(buf.Length, length - readed));
                    if (n <= 0) break;
                    ms.Write(buf, 0, n);
                    readed = readed + n;
                }
                cs = ms.ToArray();
            }
            if (readed < length) //数据流不完整,out of bound exception 
            {
                setOver();
                return cs; // don't throw exception
            }
            else
            {
                return cs;
            }
           
        }

        /// <summary>
        /// Assembles a big-endian int, the inverse of Utils.write(Stream, int): bytes 0, 0, 1, 2
        /// give 258.
        /// </summary>
        public static int makeInt(byte b3, byte b2, byte b1, byte b0)
        {
            return (((b3 & 0xff)<<24) | ((b2 & 0xff)<<16) |
                    ((b1 & 0xff)<< 8) |  (b0 & 0xff));
        }

        /// <summary>
        /// readBytes(4) always returns four bytes, so a stream that ends early yields a value built
        /// from the bytes received followed by zeros, with over set.
        /// </summary>
        int readInt()
        {
            byte[] u = readBytes(4);
            if (u != null)
                return makeInt(u[0], u[1], u[2], u[3]);
            return 0;
        }

        /// <summary>
        /// Clears every lookahead flag and marks the end, so hasNext reports TYPE_NONE from then
        /// on.
        /// </summary>
        void setOver()
        {
            _hasNext = false;
            _hasNextArrayEntry = false;
            isFirst = false;
            isInArray = false;
            over = true;
        }

        /// <summary>
        /// Value used for a null flag, a zero length or end of data: a zero of the requested
        /// numeric type, so the unboxing casts in readInteger, readDouble, readLong and readFloat
        /// succeed, and null for any other type.
        /// </summary>
        Object getNullValue(Type cls)
        {
            if (cls == typeof(Int32))
                return 0;
            else if (cls == typeof(Double))
                return (Double)0;
            else if (cls == typeof(Int64))
                return (Int64)0;
            else if (cls == typeof(float))
                return (float)0;
            else if (cls == typeof(byte))
                return (byte)0;
            else if (cls == typeof(Int16))
                return (Int16)0;
            else
                return null;
        }

        /// <summary>
        /// Parses text as String, Int32, Double, long, byte or float with that type's Parse method;
        /// any other type gives null.
        /// </summary>
        Object convertSingle(Type cls,String str)
        {
            if (cls == typeof(String))
                return str;
            if (cls == typeof(Int32))
                return Int32.Parse(str);
            if (cls == typeof(Double))
                return Double.Parse(str);
            if(cls == typeof(long))
                return Int64.Parse(str);
            if (cls == typeof(byte))
                return byte.Parse(str);
            if (cls == typeof(float))
                return float.Parse(str);
            return null;
        }
        //非Json的数组
        Object convert(Type cls,String str)
        {
            // Array types are split by convertArray; anything else goes to convertSingle.
            if (cls.IsArray)
                return convertArray(cls, str);
            return convertSingle(cls, str);
        }
        /// <summary>
        /// Splits comma-separated text and parses each piece as the element type, so "1,2,3" with
        /// int[] gives an int array of 1, 2 and 3.
        /// </summary>
        Object convertArray(Type cls,String str)
        {
            
            Type type = cls.GetElementType();
            ArrayList arr = new ArrayList();
            String[] vs = str.Split(',');
            for (int i = 0; i < vs.Length;i++ )
            {
                arr.Add(convertSingle(type,vs[i]));
            }
            if(arr.Count==0)
                return null;
            return arr.ToArray(type);

        }

        /// <summary>
        /// Reads one value after a TYPE_OBJECT header: a null flag byte, and for a non-null value a
        /// 4-byte length and that many bytes. The finally block reads the next header on every
        /// exit, including early returns and a throwing deserialization, so the lookahead stays in
        /// step with the stream.
        /// </summary>
        object innerReadObject(Type cls)
        {
            try
            {
                if (over) return getNullValue(cls);
                int isNull = readByte();
                if (isNull == -1)
                {
                    return getNullValue(cls);
                }
            
                // A null flag has no length after it, so the default is returned at once.
                if (isNull == StatusCode.isNull)
                {
                    return getNullValue(cls);
                }
            
                // An Object target is read as a string.
                if (cls == typeof(Object)) cls = typeof(String);
                int len=readInt();

                // A zero length also gives the default, so an empty string written by
                // ObjectSerializer reads back as null.
                if (len == 0)
                {
                    return getNullValue(cls);
                }
               
                byte[] cs = readBytes(len);
                // byte[] gets the raw payload and byte gets its first byte; all other targets
                // decode the bytes as UTF-8.
                if (cls == typeof(byte[])) return cs;
                if (cls == typeof(byte)) return cs[0];
           
                String txt = UTF8Encoding.UTF8.GetString(cs,0,cs.Length);
           
                if (cls == typeof(String)) return txt;
            
                // Non-string targets, numbers included, are parsed as JSON, so doubles need a
                // point as the decimal separator, as ObjectSerializer writes them.
                return  JsonConvert.DeserializeObject(txt,cls);
            }
            finally
            {
                readHeader();
            }
        }

        /// <summary>
        /// Reads an array after a TYPE_ARRAY header. Each entry is an isArrayEntry byte, a null
        /// flag and, for a non-null entry, a length and payload. The byte after each entry is
        /// either another isArrayEntry or the next value's header, which is passed to
        /// readHeader(int) rather than read again. An array with no entries, whose header is
        /// followed directly by the next header, comes back as null.
        /// </summary>
        object innerReadArray(Type cls)
        {
            if (over) return null;
            // cls must be an array type such as String[]; its element type decides how entries are
            // decoded.
            if (!cls.IsArray)
            {
                throw new IOException("conn't read array from class type : "+cls.Name);
            }
            // Set when the next header has already been consumed and passed to readHeader(int), so
            // the finally block does not read another byte.
            bool isfinish = false;
            try
            {
                int u=readByte();
                if(u==-1) return null;
                if (u == StatusCode.isArrayEntry)//arrayentry
                {
                    ArrayList li = new ArrayList();
                    Type clsn=cls.GetElementType();
                    while (true)
                    {
                        u = readByte();
                        if(u==-1){
                            break;
                        }            
                        if (u == StatusCode.isNotNull)//not null
                        {
                            int len=readInt();
                            if (len == 0)
                            {
                                li.Add(getNullValue(clsn));
                            }
                            else
                            {
                            byte[] cs = readBytes(len);
                            // byte[] elements keep the raw payload, strings get the decoded text,
                            // and other element types go through JSON.
                            if (clsn == typeof(byte[])) li.Add(cs);
                            else
                            {
                                String txt = UTF8Encoding.UTF8.GetString(cs,0,cs.Length);
                            
                                if (clsn == typeof(String))
                                    li.Add(txt);
                                else 
                                    li.Add(JsonConvert.DeserializeObject(txt,clsn));
                                
                            }
                            }
                        }
                        else
                        {
                            // Any flag other than isNotNull adds the element type's default.
                            li.Add(getNullValue(clsn));
                        }
                        // The byte after the entry decides whether the array continues.
                        u=readByte();
                        if (u != StatusCode.isArrayEntry)
                        {
                            if (u == -1)
                            {
                                break;
                            }
                            else
                            {
                                //hasNextHeader
                                isfinish=true;
                                readHeader(u);
                                break;
                            }
                        }
                
                    }
            
                    // If the data ended before any element was added, this is skipped and the
                    // method returns null.
                    if (li.Count>0)
                    {
                        // ArrayList.ToArray(Type) builds a typed array, so the result can be cast
                        // to cls.
                        return li.ToArray(clsn);
                    }
            
                }else
                {
                    // The byte was not an entry marker, so the array is empty and that byte is the
                    // next value's header.
                    isfinish=true;
                    readHeader(u);
                    return null;
                }
            }
            finally
            {
                if (!isfinish)
                    readHeader();
            }
       
            return null;

        }

        /// <summary>
        /// Passes each array entry to handler.onData with a zero-based row index instead of
        /// collecting them. Unlike the other overload, cls is the type of one entry, not an array
        /// type: readResultSet passes String[] so each row arrives as a String[], and
        /// readMultiResultSet passes String[][]. The entry layout and header handling match the
        /// collecting overload.
        /// </summary>
        void innerReadArray(Type cls, IReadHandler handler)
        {
            if (over) return;
            bool isfinish = false;
            try
            {
                int u = readByte();
                if (u == -1) return;
                if (u == StatusCode.isArrayEntry)//arrayentry
                {
                    int rowNum = 0;
                    while (true)
                    {
                        u = readByte();
                        if (u == -1)
                        {
                            break;
                        }
                        if (u == StatusCode.isNotNull)//not null
                        {

                            int len = readInt();
                            if (len == 0)
                            {
                                handler.onData(rowNum, getNullValue(cls));
                            }
                            else
                            {
                            byte[] cs = readBytes(len);
                            Object obj = null;
                            if (cls == typeof(byte[])) obj=cs;
                            else if (cls == typeof(byte)) obj= cs[0];
                            else
                            {
                                String txt = UTF8Encoding.UTF8.GetString(cs,0,cs.Length);

                                if (cls == typeof(String))
                                    obj= txt;
                                else
                                    obj=JsonConvert.DeserializeObject(txt,cls);

                            }
                            handler.onData(rowNum, obj);
                            }

                        }
                        else
                        {
                            handler.onData(rowNum, getNullValue(cls));
                        }
                        // rowNum counts every entry, null ones included, so indexes match entry
                        // positions.
                        rowNum++;
                        u = readByte();
                        if (u != StatusCode.isArrayEntry)
                        {
                            if (u == -1)
                            {
                                break;
                            }
                            else
                            {
                                //hasNextHeader
                                isfinish = true;
                                readHeader(u);
                                break;
                            }
                        }

                    }
               

                }
                else
                {
                    isfinish = true;
                    readHeader(u);
                    return;
                }
            }
            finally
            {
                if (!isfinish)
                    readHeader();
            }

        }

        /// <summary>
        /// Returns getNullValue(cls) (null, or a zero for a value type) when the next value is
        /// neither a plain value nor an array, for example a stream or the end of data.
        /// </summary>
        public object read(Type  cls)
        {
            if (isFirst) {
                readHeader();
            }
            // Only TYPE_OBJECT and TYPE_ARRAY are decoded here; for the array case cls must be an
            // array type.
            int type = hasNext();
            if(type==TYPE_OBJECT){
                return innerReadObject(	cls);
            }else if(type==TYPE_ARRAY){
                return innerReadArray(	cls);
            }
            return getNullValue(cls);//TYPE_NONE		
        }

        /// <summary>
        /// Requires the next value to be an array and passes its entries to handler; any other
        /// kind, including end of data, throws IOException.
        /// </summary>
        public void readArray(Type cls,IReadHandler handler)
        {
            if (isFirst)
            {
                readHeader();
            }
            int type = hasNext();
            if (type == TYPE_ARRAY)
            {
                innerReadArray(cls, handler);
            }
            else
                throw new IOException("current node type is not array , conm't support");

        }

        /// <summary>
        /// Reads the next value as text: a single value as a string, an array as String[]. For any
        /// other kind it calls readString, which in that same state returns null.
        /// </summary>
        public object read(){
            if (isFirst) {
                readHeader();
            }
            int type = hasNext();
            if(type==TYPE_OBJECT){
                return innerReadObject(typeof(String));
            }else if(type==TYPE_ARRAY){
                return innerReadArray(typeof(String[]));
            }
            return readString();//TYPE_NONE
		
        }

        /// <summary>
        /// Expects two values in a row: a metadata array of column names, then an array whose
        /// entries are JSON string arrays, one per row. A missing or empty metadata array reads as
        /// null, and the rows value is then left unread.
        /// </summary>
        public void readResultSet(ResultSetReader reader)
        {
            String[] mds=(String[])read(typeof(String[]));
            if(mds!=null){
                reader.onMetadata(mds);
                readArray(typeof(String[]),reader);
            }
	
        }

        /// <summary>
        /// Expects a count, then a metadata array, then an array whose entries are each a
        /// String[][] of rows. A count of zero, which is also what a null or missing count reads
        /// as, stops before the metadata is read.
        /// </summary>
        public void readMultiResultSet(MultiResultSetReader reader)
        {
            int count = readInteger();
            if(count!=0){
                reader.onCount(count);
                String[] mds=(String[])read(typeof(String[]));
                if(mds!=null){
                    reader.onMetadata(mds);
                    readArray(typeof(String[][]),reader);
                }
            }
        }

        /// <summary>
        /// These casts unbox the result of read(Type); on empty input they still work because
        /// getNullValue returns a zero of the same type, and readString gives null.
        /// </summary>
        public double readDouble(){
            return (Double)read(typeof(Double));
        }
        public long readLong(){
            return (long)read(typeof(Int64));
        }
        public float readFloat(){
            return (float)read(typeof(float));
        }
        public int readInteger(){
            return (int)read(typeof(Int32));
        }
        public String readString(){
            return (String)read(typeof(String));
        }
        /// <summary>
        /// Maps the lookahead header to a TYPE_ constant. TYPE_ARRAYENTRY appears only when the
        /// header byte itself is an entry marker; read(Type) treats that as nothing to read and
        /// readArray rejects it.
        /// </summary>
        public int hasNext(){
            if (isFirst) {
                readHeader();
            }
            if(_hasNext){
                if(_hasNextArrayEntry) return TYPE_ARRAYENTRY;//arrayentry
                if(header==StatusCode.isObjectArray) return TYPE_ARRAY;//array
                if(header==StatusCode.isNotObjectArray) return TYPE_OBJECT;//object		
                if(header==StatusCode.isStream) return TYPE_STREAM;
            }
            return TYPE_NONE;
        }

        /// <summary>
        /// True only when the last header byte read is isArrayEntry.
        /// </summary>
        public bool hasNextArrayEntry()
        {
            if (isFirst) {
                readHeader();
            }
            return _hasNextArrayEntry;
        }

        /// <summary>
        /// Closes the underlying stream; with HttpServiceClient that is the response stream or its
        /// gzip wrapper.
        /// </summary>
        public void close()
        {
            input.Close();
        }

        /// <summary>
        /// Copies exactly len bytes of a stream value into outStream and then closes outStream. A
        /// missing or empty stream leaves outStream unwritten; data that ends early is copied as
        /// far as it goes and marks the reader over.
        /// </summary>
        public void read(Stream outStream)
        {
            if (isFirst)
            {
                readHeader();
            }
            int type = hasNext();
            if (type == TYPE_STREAM)
            {
                try
                {
                    // After the isStream header come a null flag, a 4-byte length and then the raw
                    // bytes, as StreamSerializer writes them.
                    if (over) return;
                    int u = readByte();
                    if (u == -1)
                    {
                        return;
                    }

                    if (u == StatusCode.isNull)
                    {
                        return;

                    }
                    int len = readInt();
                    // A zero or negative length returns before the inner try, so outStream is not
                    // closed in that case.
                    if (len <= 0)
                    {

                        return;
                    }
                    try
                    {

                        int readed = 0;

                        byte[] sbr = new byte[1024];
                        int b = 0;
                        int left = len;
                        int buffersize = 1024;
                        // Requests are capped at 1024 bytes and at the bytes still due, so a
                        // 2500-byte stream is copied as 1024, 1024 and 452.
                        if (left < sbr.Length) buffersize = left;
                        // read returns 0 only when the input has ended, which stops the copy
                        // early.
                        while ((b = read(input, sbr, buffersize)) > 0)
                        {
                            outStream.Write(sbr, 0, b);

                            readed = readed + b;
                            left = len - readed;


                            if (left < sbr.Length) buffersize = left;
                            if (readed == len)
                            {

                                break;

                            }

                        }
                    }
                    finally
                    {
                        if (outStream != null)
                        {
                            outStream.Close();
                        }
                    }
                }
                finally
                {
                    // After the stream, the next header is read so later reads stay in step.
                    readHeader();
                }

            }

        }

    }
}
