/*
 * Holds a stream together with its part name, file name and content type; this class neither opens
 * nor closes the stream itself.
 */
using System;
using System.IO;

namespace Talsarix.WebClient.Http
{
    public sealed class NamedFileStream
    {
        public String Name;
        public String Filename;
        public String ContentType;
        public Stream Stream;

        public NamedFileStream()
        { }

        public NamedFileStream(String name, String filename, String contentType, Stream stream)
        {
            this.Name = name;
            this.Filename = filename;
            this.ContentType = contentType;
            this.Stream = stream;
        }
    }
}
