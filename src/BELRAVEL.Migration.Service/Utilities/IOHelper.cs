/*
 * Reads a text file lazily, line by line, passes each line through func and yields only non-null
 * results, so callers return null to skip a line. The file opens on the first enumeration step and
 * closes when enumeration ends or is disposed. Each new enumeration reads the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BELRAVEL.Migration.Service.Utilities
{
    public class IOHelper
    {
        public static IEnumerable<T> ReadLine<T>(string path, Func<string, T> func)
        {
            // The true argument makes the reader detect the encoding from a byte order mark.
            using (var reader = new StreamReader(path, true))
            {
                while (!reader.EndOfStream)
                {
                    var item = func(reader.ReadLine());
                    if (item == null)
                    {
                        continue;
                    }

                    yield return item;
                }
            }
        }
    }
}
