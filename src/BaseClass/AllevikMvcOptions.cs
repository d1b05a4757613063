using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// Has no members; it is bound through IOptions and filled by AddAllevik's setupAction.
    /// </summary>
    public class AllevikMvcOptions
    {
        public AllevikMvcOptions()
        {
        }
    }
}
