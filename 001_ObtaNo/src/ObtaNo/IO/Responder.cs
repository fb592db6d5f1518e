/*
 * Calls a named method on a target object by reflection, passing the BMInvoke's parameters. If the
 * incoming call's Method is one of a fixed set of names, the BMConnection instance replaces the
 * stored target. Any exception, including a missing method, is logged and the call returns null.
 */
using System;
using System.Reflection;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
    public class Responder
    {
        private static ILogger log = LoggerFactory.GetLogger("Responder");

        private object target;
        private string resultMethod;

        public Responder(object target, string resultMethod)
        {
            this.target = target;
            this.resultMethod = resultMethod;
        }

        protected static bool isBMConnectionMethod(string method)
        {
            switch (method)
            {
                case "onKillEvent":
                case "RequestData":
                case "RequestXML":
                case "bmPause":
                case "GetPortalId":
                case "setCapabilities":
                case "onControlSchemeParsed":
                    return true;
                default:
                    return false;
            }
        }

        public object Invoke(BMInvoke invocation)
        {
            try
            {
                object invokeTarget = target;
                if (isBMConnectionMethod(invocation.Method))
                {
                    invokeTarget = BMConnection.getInstance();
                }
                // The method called is resultMethod, not invocation.Method. The invocation's name
                // only decides which target receives the call.
                return invokeTarget.GetType().InvokeMember(resultMethod, BindingFlags.InvokeMethod, null, invokeTarget, invocation.Params);
            }
            catch (Exception e)
            {
                log.Error("Exception invoking method: " + e);
            }
            return null;
        }
    }
}
