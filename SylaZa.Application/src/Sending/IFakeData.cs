using System;

namespace SylaZa.Application.Sending
{
    /// <summary>Generates a named fake value from the given random source.</summary>
    public interface IFakeData
    {
        /// <summary>
        /// The fake value the name stands for, drawn from the given random source.
        /// </summary>
        string ValueOf(string name, Random random);
    }
}
