using System;
using System.IO;

namespace LEAPClient
{
    /// <summary>
    /// Writes one value's null marker and body to the stream.
    /// </summary>
    public interface ISerializer
    {
        void serializer(Stream output, Object obj);
    }
}
