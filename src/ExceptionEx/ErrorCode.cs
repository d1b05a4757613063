/*
 * Internal error codes: Default is -1, InitError is 1 and UnknownError is 500.
 */
namespace Allevik.FrameWorkCore.ExceptionEx
{
    internal enum ErrorCode
    {
        Default = -1,
        InitError = 1,
        UnknownError = 500
    }
}
