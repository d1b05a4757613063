/*
 * Chooses whether results come back as a string or bytes, and how post data is given.
 */
using System;

namespace Allevik.FrameWorkCore.Utility
{
    public enum ResultType
    {
        String,
        Byte
    }

    public enum PostDataType
    {
        String,
        Byte,
        FilePath
    }
}
