/*
 * Combines a left and a right operand of given types into a result.
 */
using Newtonsoft.Json;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 运算器
    /// </summary>
    public interface IOperater<L, R, T>
    {
        T DoOperater(L left, R right);
    }
}
