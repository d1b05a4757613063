/*
 * Chooses hash or random routing; neither member is zero, the default.
 */
using System;

namespace Allevik.FrameWorkCore.Router
{
    public enum RouterType
    {
        Hash = 1,
        Random = 2
    }
}
