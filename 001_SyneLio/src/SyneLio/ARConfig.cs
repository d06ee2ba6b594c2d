/*
 * Holds the account and project keys as public string fields, all null until assigned, in one
 * shared instance.
 */
using System;
using SyneLio;
using UnityEngine;
namespace SyneLio
{
    public class ARConfig : ARSynSingleton<ARConfig>
    {
        public String UserKey = null;
        public String AppID = null;
        public String SecretKey = null;
        public String ArMapKey = null;
        public String ResourceId = null;
        public String ProjectId = null;

    }
}
