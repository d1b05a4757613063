/*
 * Delegate that returns a Boolean for a function id, used as a role check.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI
{
    public delegate Boolean CheckRole(String functionId);
}
