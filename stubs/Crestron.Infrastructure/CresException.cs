// Stand-in for Crestron.Infrastructure.CresException of the platform SDK: the exception the
// library throws for its own file and conversion errors.
using System;

namespace Crestron.Infrastructure
{
    public class CresException : Exception
    {
        public CresException(string message)
            : base(message)
        {
        }
    }
}
