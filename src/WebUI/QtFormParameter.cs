/*
 * Plain property bag grouping a type, a form id, add and edit action names, a submit function name
 * and a form GUID.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI {
    public class QtFormParameter {
        public Type T { get; set; }
        public string FormId { get; set; }
        public string AddAction { get; set; }
        public string EditAction { get; set; }
        public string SubmitFunction { get; set; }
        public string FormGuid { get; set; }
    }
}
