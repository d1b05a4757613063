/*
 * Two property bags: one describes a tab strip by id, type and per-tab settings; the other holds
 * one tab's click handler, content id and text.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI {
    public class QtFormTabsParameter{
        public string TabsId { get; set; }
        public List<QtFormTabOneParameter> TabsParameters { get; set; }

        public Type T { get; set; }
    }

    public class QtFormTabOneParameter {
        public string OnClick { get; set; }
        public string ContentId { get; set; }
        public string Text { get; set; }
    }
}
