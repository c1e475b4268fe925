/*
 * Extension helpers that read a nullable bool with null treated as false, either as is or negated.
 */
using System;

namespace Core.Util
{
    public static class Nullable
    {
        public static bool IsValidAndTrue(this bool? nullBool)
        {
            return nullBool.HasValue && nullBool.Value;
        }

        public static bool IsNullOrFalse(this bool? nullBool)
        {
            return !nullBool.HasValue || !nullBool.Value;
        }
    }
}
