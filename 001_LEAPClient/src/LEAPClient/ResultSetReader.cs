/*
 * Handler for FixedLengthReader.readResultSet: onMetadata receives the column names and onRow each
 * row with its zero-based index.
 */
using System;

namespace LEAPClient
{
    public abstract class ResultSetReader:IReadHandler
    {
        public abstract void onMetadata(String[] mds);
        public abstract void onRow(Int32 index,String[] row);
        public void onData(int index, object data)
        {
            this.onRow(index, (String[])data);
        }
    }
}
