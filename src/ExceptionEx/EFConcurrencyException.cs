/*
 * BusinessException subtype for EF concurrency failures; both constructors forward to the base, so
 * MesssageCode is set only by the two-argument one.
 */
namespace Allevik.FrameWorkCore.ExceptionEx
{
    public class EFConcurrencyException : BusinessException
    {
        /// <summary>
        /// EF 并发异常
        /// </summary>
        /// <param name="message"></param>
        public EFConcurrencyException(string message)
            : base(message)
        { }

        public EFConcurrencyException(string message,string messageCode):base(message, messageCode)
        {

        }
    }
}
