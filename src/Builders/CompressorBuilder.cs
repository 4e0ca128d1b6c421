/*
 * Each record yields one document, its query as Base64 of gzip bytes, and no request is sent.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Collections.Generic;

namespace VellaTia.Builders
{
  /// <summary>
  /// Builds each record's query, gzip-compressed and Base64-encoded, without asking a service.
  /// </summary>
  public class CompressorBuilder : Builder
  {
    public CompressorBuilder()
      : base("Compressor")
    {
    }

    protected override IEnumerable<object> BuildDocuments(string query)
    {
      byte[] bytes = Encoding.UTF8.GetBytes(query);
      using (MemoryStream stream = new MemoryStream())
      {
        // Disposing the GZipStream first flushes its last block and footer into the MemoryStream,
        // and ToArray still works after that stream is closed.
        using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
        {
          zip.Write(bytes, 0, bytes.Length);
        }

        return new object[] { Convert.ToBase64String(stream.ToArray()) };
      }
    }
  }
}
