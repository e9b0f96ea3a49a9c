namespace Fenrotor.Collections.Generic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumList
    {
        /// <summary>
        /// Every member of the enum T, in declaration order of its values.
        /// </summary>
        public static List<T> EnumToList<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }
    }
}
