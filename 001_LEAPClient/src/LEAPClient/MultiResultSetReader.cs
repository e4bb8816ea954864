/*
 * Handler for FixedLengthReader.readMultiResultSet: it receives the count, then the column names,
 * then each array entry as a block of rows.
 */
using System;
namespace LEAPClient
{

    public abstract class MultiResultSetReader : IReadHandler
    {

        public abstract void onMetadata(String[] mds);
        public abstract void onCount(Int32 count);
        public abstract void onRow(String[][] rows);
	
      
        /// <summary>
        /// The entry index is dropped and each entry is cast to String[][].
        /// </summary>
        public void onData(int index, object data)
        {
            onRow((String[][])data);
        }
    }
}
