/*
 * Delegate type passing a file name together with a Stream to a handler.
 */
using System.IO;

namespace Lorlaria.Data
{
    public delegate void ApplyStreamCallback(string filename, Stream stream);
}
