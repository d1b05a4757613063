/*
 * Names the response formats: Json, Xml or plain Text.
 */
namespace Allevik.FrameWorkCore.WebDataHub
{
    public enum ResponseType
    {
        Json,
        Xml,
        Text
    }
}
