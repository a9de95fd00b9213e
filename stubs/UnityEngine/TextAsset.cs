// Stand-in for UnityEngine.TextAsset (Unity can't be had here): the contents of a text or binary file
// under Resources (.json .txt .csv .xml .bytes), as text and as bytes.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        string textValue;

        internal TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] data) { this.data = data ?? new byte[0]; }

        /// <summary>The bytes decoded as UTF-8 (a byte order mark, UTF-8 or UTF-16, is honoured and left out).</summary>
        public string text
        {
            get
            {
                if (textValue == null)
                    using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                        textValue = reader.ReadToEnd();
                return textValue;
            }
        }

        public byte[] bytes { get { return data; } }
    }
}
