/*
 * Empty type held by RequestContext.MyRequest; it has no members.
 */
namespace Allevik.FrameWorkCore.WebDataHub
{
    public class Request
    {
    }
}
