/*
 * Checks one property's value on an object, with optional extra argument text, and returns a
 * ValidateResult.
 */
using System;
using System.Reflection;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 数据验证接口
    /// </summary>
    public interface IValidateValue
    {
        ValidateResult Validator(object obj, PropertyInfo property, object value, String extArgs = "");
    }
}
