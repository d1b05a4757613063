using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public partial class StringQtExpression
    {
        /// <summary>
        /// The text with every variable key replaced by its value, as EncryptQtExpression.replaceVar does.
        /// </summary>
        public override string Compute()
        {
            string result = OrgExperession;
            if (VarDic != null && VarDic.Count > 0)
            {
                foreach (KeyValuePair<string, object> pair in VarDic)
                    result = result.Replace(pair.Key, pair.Value.ToString());
            }
            return result;
        }
    }
}
