/*
 * Declares an attribute type with no properties or state of its own.
 */
using System;
using System.Security.Cryptography;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public class EncryptAttribute : Attribute
    {
        public EncryptAttribute()
        {
        }
    }
}
