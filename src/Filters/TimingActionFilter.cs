/*
 * Measures how long each Web API action takes and logs it, unless NoLogAttribute is on the action
 * or its controller. The executing hook starts a Stopwatch and stores it in the request's
 * Properties under a private key. The executed hook finds it there, stops it and writes the
 * controller name, action name and elapsed milliseconds to debug output and to LogHelper.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Common.Define;


namespace velroVik.Filters
{
    /// <summary>
    /// 接口耗时统计
    /// </summary>
    public class TimingActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Request property key that links the two hooks; a request without it was skipped and is
        /// not logged.
        /// </summary>
        private const string Key = "__action_duration__";

        public override Task OnActionExecutingAsync(HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            if (SkipLogging(actionContext))
            {
                return base.OnActionExecutingAsync(actionContext, cancellationToken);
            }

            var stopWatch = new Stopwatch();
            actionContext.Request.Properties[Key] = stopWatch;

            stopWatch.Start();

            return base.OnActionExecutingAsync(actionContext, cancellationToken);
        }

        public override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            if (!actionExecutedContext.Request.Properties.ContainsKey(Key))
            {
                return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
            }

            // The as-cast gives null if anything else is stored under the key, and then nothing is
            // logged.
            var stopWatch = actionExecutedContext.Request.Properties[Key] as Stopwatch;

            if (stopWatch != null)
            {
                stopWatch.Stop();

                var actionName = actionExecutedContext.ActionContext.ActionDescriptor.ActionName;
                var ctrName = actionExecutedContext.ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName;

                string result = string.Format("controller：【{0}】 - action：【{1}】 take: {2} ms", ctrName, actionName, stopWatch.Elapsed.TotalMilliseconds);
                Debug.Print(result);
                LogHelper.LogTiming(this.GetType(), result);
            }

            return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }

        private static bool SkipLogging(HttpActionContext actionContext)
        {
            return actionContext.ActionDescriptor.GetCustomAttributes<NoLogAttribute>().Any() ||
                    actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<NoLogAttribute>().Any();
        }
    }

    /// <summary>
    /// Marks an action or controller to be left out of timing; Inherited lets derived classes and
    /// overriding methods keep the mark.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, Inherited = true)]
    public class NoLogAttribute : Attribute
    {

    }
}
