using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ValneRen.Helpers
{
    /// <summary>
    /// Reads images compiled into this assembly.
    /// </summary>
    public static class EmbeddedResourceHelper
    {

        public static Bitmap GetBitmap(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Matches by suffix because manifest names carry the namespace and folder prefix; with
            // several matches the first wins.
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(name));

            if (resource == null)
            {
                throw new Exception($"Resource with name {name} not found");
            }

            Stream stream = assembly.GetManifestResourceStream(resource);

            if (stream == null)
            {
                throw new Exception($"Resource with name {name} not found");
            }

            // The bitmap is built from a copy, left open because a Bitmap needs its stream kept open
            // for as long as the image lives; the resource stream itself is closed.
            var mStream = new MemoryStream();
            using (stream)
            {
                stream.CopyTo(mStream);
            }
            mStream.Position = 0;
            return new Bitmap(mStream);
        }
    }
}
