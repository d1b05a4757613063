/*
 * Wraps the ConditionItem list of one search. The constructor creates an empty list, so a new
 * QueryModel has Items ready to add to.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch.Model
{
    [Serializable]
    [DataContract]
    public class QueryModel
    {
        public QueryModel()
        {
            Items = new List<ConditionItem>();
        }

        [DataMember]
        public List<ConditionItem> Items { get; set; }
    }
}
