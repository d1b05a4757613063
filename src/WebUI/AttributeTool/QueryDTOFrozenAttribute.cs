/*
 * Stateless attribute marked Obsolete, so any use draws a compiler warning pointing to
 * DTOQueryAttribute.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    [Obsolete("use DTOQueryAttribute")]
    public class QueryDTOFrozenAttribute : Attribute
    {
        public QueryDTOFrozenAttribute()
        {
        }
    }
}
