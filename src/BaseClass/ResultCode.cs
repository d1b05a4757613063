/*
 * Numbers the result codes, with Success at zero and Fail set apart at 99.
 */
using Allevik.FrameWorkCore.ExceptionEx;

namespace Allevik.FrameWorkCore.BaseClass
{
    public enum ResultCode
    {
        Success = 0,
        Args = 1,
        Token = 2,
        Oauth = 3,
        MaxLimit = 4,
        Business = 5,
        Fail = 99
    }

  
}
