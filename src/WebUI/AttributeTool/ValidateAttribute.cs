/*
 * Names a validator type plus an optional extra argument string. Validate throws if that type does
 * not implement IValidateValue. Otherwise it creates a fresh instance with the parameterless
 * constructor on every call and returns its Validator result for the object, property and value.
 */
using System;
using System.Reflection;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public  class ValidateAttribute : Attribute
    {
        public ValidateAttribute(Type t, string extArgs="")
        {
            _t = t;
            _extArgs = extArgs;
        }
        private Type _t;
        private string _extArgs;

        public ValidateResult Validate(Object obj, PropertyInfo property, object value)
        {
            if (!typeof(IValidateValue).IsAssignableFrom(_t))
            {
                throw new Exception(_t.Name + "不属于IValidateValue类型");
            }
            else
            {
                IValidateValue attribute = Activator.CreateInstance(_t) as IValidateValue;
                return attribute.Validator(obj, property,value, _extArgs);
            }
        }

    }
}
