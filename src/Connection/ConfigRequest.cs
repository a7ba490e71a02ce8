/*
 * Request of the remote configuration from the config server (GlobalConstants.ConfigIP/ConfigURL).
 */
using PelnoLor;
using UnityEngine;

namespace Connection
{
    public class ConfigRequest : ConnectionRequest
    {
        public ConfigRequest(MonoBehaviour coroutineHolder) : base(coroutineHolder, GlobalConstants.ConfigIP, GlobalConstants.ConfigURL)
        {
        }
    }
}
