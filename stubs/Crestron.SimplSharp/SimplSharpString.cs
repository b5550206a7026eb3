// Stand-in for Crestron.SimplSharp.SimplSharpString of the platform SDK: a string with the
// encoding it is to be sent in.
using Crestron.Logos.SplusObjects;

namespace Crestron.SimplSharp
{
    public class SimplSharpString
    {
        private readonly string m_value;
        private readonly CrestronStringEncoding m_encoding;

        public SimplSharpString(string value, CrestronStringEncoding encoding)
        {
            m_value = value ?? string.Empty;
            m_encoding = encoding;
        }

        public CrestronStringEncoding StringEncoding
        {
            get { return m_encoding; }
        }

        public override string ToString()
        {
            return m_value;
        }
    }
}
