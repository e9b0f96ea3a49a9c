/*
 * Declares one static Subdivision lookup, keyed by string, for the partial class.
 */
using System.Collections.Generic;

namespace Fenrotor.Globalization
{
    using SubdivisionDictionary = Dictionary<string, Subdivision>;

    public partial class Subdivision
    {
        /// <summary>
        /// Has no initializer here, so it reads null until something assigns it.
        /// </summary>
        private static SubdivisionDictionary subdivisionDictionary;
    }
}
