/*
 * Returns a new Random seeded from the hash code of a freshly generated GUID.
 */
using System;

namespace Callator.Huiwu.Core.Helper
{
    public static class RandomHelper
    {
        /// <summary>每次一个不同种子的随机数发生器(连续调用也不重复)</summary>
        public static Random Random()
        {
            return new Random(Guid.NewGuid().GetHashCode());
        }
    }
}
