using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Utility
{
    using System.Linq;

    /// <summary>
    /// 验证结果类
    /// </summary>
    public class ValidatorResult
    {
        public List<ValidatorFieldMessage> Validators = null;
        public ValidatorResult()
        {
            Validators = new List<ValidatorFieldMessage>();
        }

        public bool IsValid
        {
            get
            {
                // IsValid is true when no error message has been added, so an empty list
                // reads as true.
                return !this.Validators.Any();
            }
        }
    }

    /// <summary>
    /// 错误具体对象
    /// </summary>
    public class ValidatorFieldMessage
    {
        public ValidatorFieldMessage()
        {
        }
        public string Field { get; set; }

        public string ErrorMessage { get; set; }
    }
}
