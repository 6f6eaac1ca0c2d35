/*
 * Serializable wrapper for a list of cached order records, marked Preserve so code stripping keeps
 * it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    [Serializable, Preserve]
    public class OrderCaches
    {
        public List<BasePayAgent.CacheOrderInfo> orderList;
    }
}
