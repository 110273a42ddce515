/*
 * Exposes POST endpoints under the AM prefix that report whether an app interface is activated and
 * forward object property-change and object-move events to custom apps. Each event endpoint builds
 * a delegate, and AppInvoker.Invoke calls it with the matching auto-action implementations. Inside
 * the delegate a connection scope is opened, the request's person is made current through
 * ApiUtils.SetCurrentUser, and the app is called. The endpoints ending in "-ing" collect failed
 * results into an ObjectPropertyModifyResult or ObjectMoveResult; those ending in "-ed" return an
 * empty 200. Any exception is wrapped in a CustomAppException that carries the request values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Mimerex.API.Common.Http;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.Apps.API;
using Mimerex.Context.DB;
using Mimerex.Custom.Apps.WebService.AAD;
using ActivationAttribute = Mimerex.Custom.Apps.WebService.Infrastructure.ActivationAttribute;
using Mimerex.Custom.Apps.WebService.Exceptions;
using Mimerex.Context;

namespace Mimerex.Custom.Apps.WebService.Controllers
{
    [Activation(RequiredModules = ActivationAttribute.ModulesCombination.AMCustomApps)]
    [AADAuthorize]
    [RoutePrefix("AM")]
    public class AMCustomAppsController : ApiController
    {
        /// <summary>
        /// Both controllers read the invoker through the same cache key, so they share whatever
        /// instance the cache holds.
        /// </summary>
        private IAppInvoker AppInvoker => CacheUtil.GetOrCreateCachedItem("WS_AppInvoker",
                () => new AppInvoker(), 1140, 0, true);

        [HttpPost]
        [Route("IsInterfaceActivated")]
        public IHttpActionResult IsInterfaceActivated([FromBody] IsInterfaceActivatedRequest request)
        {
            // The name becomes an assembly-qualified lookup, e.g. Name "ISample" gives
            // "Mimerex.Apps.API.ISample, Mimerex.Apps"; Type.GetType returns null for an unknown
            // name, and that null becomes a CustomAppException.
            var targetType = Type.GetType($"Mimerex.Apps.API.{request.Name}, Mimerex.Apps") ?? throw new CustomAppException($"Type '{request.Name}' was not found.");
            if (!targetType.IsInterface)
            {
                throw new CustomAppException($"Type '{request.Name}' is not an interface.");
            }

            // For an interface type, GetInterfaces lists the interfaces it inherits, so only
            // interfaces that derive from ICustomWS get past this check.
            if (!targetType.GetInterfaces().Contains(typeof(ICustomWS)))
            {
                throw new CustomAppException($"Type '{request.Name}' is not valid Mimerex Custom Apps interface.");
            }

            return Ok(AppInvoker.IsInterfaceActivated(targetType));
        }

        [HttpPost]
        [Route("OnObjectPropertyModifying")]
        public IHttpActionResult OnObjectPropertyModifying([FromBody] OnObjectPropertyModifyingRequest request)
        {
            /// Default result
            var result = new ObjectPropertyModifyResult
            {
                Message = string.Empty
            };            
            try
            {
                /// Prepare empty result for action for Invoker
                Tuple<bool, string> tupleResult = null;
                // Collects every result whose Item1 is false across all app calls, while
                // tupleResult holds only the latest one.
                var errors = new List<Tuple<bool, string>>();
                /// Action for Invoker
                System.Action<IObjectPropertyAutoAction> invokerAction = delegate (IObjectPropertyAutoAction action)
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        // Set inside the delegate so that any API code the app calls sees
                        // request.PersonId through GetCurrentPersonId.
                        ApiUtils.SetCurrentUser(request.PersonId);

                        tupleResult = action.OnObjectPropertyModifying(scope.LegacyConnection, request.PropertyId, request.PersonId, request.NewValue);
                        // A null tuple returned by an app throws here, and the outer catch wraps
                        // that exception.
                        if (!tupleResult.Item1)
                        {
                            errors.Add(tupleResult);
                        }
                    }
                };

                /// Call App for this action
                AppInvoker.Invoke(invokerAction);

                /// Set response
                if (errors.Any())
                {
                    result.Success = false;
                    // Each message gets its own trailing break, e.g. errors "A" and "B" give
                    // "A<br/>B<br/>"; with no errors Message stays empty and Success is true.
                    foreach (Tuple<bool,string> tmpTuple in errors)
                    {
                        result.Message += tmpTuple.Item2 + "<br/>";
                    }
                }
                else
                {
                    result.Success = true;
                }
            }
            catch (Exception exc)
            {
                // Failures from Invoke and from the apps are caught alike, and the original
                // exception is kept as the inner exception.
                throw new CustomAppException($"Exception during OnObjectPropertyModifying (propertyId = {request.PropertyId.ToString()}, personId = {request.PersonId.ToString()}, newValue = {request.NewValue})", exc);
            }

            return Ok(result);
        }

        [HttpPost]
        [Route("OnObjectPropertyModified")]
        public IHttpActionResult OnObjectPropertyModified([FromBody] OnObjectPropertyModifiedRequest request)
        {
            try
            {
                /// Action for Invoker
                System.Action<IObjectPropertyAutoAction> invokerAction = delegate (IObjectPropertyAutoAction action)
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        ApiUtils.SetCurrentUser(request.PersonId);
                        // These handlers return nothing, so a thrown exception is the only way an
                        // app's failure reaches the caller.
                        action.OnObjectPropertyModified(scope.LegacyConnection, request.PropertyId, request.PersonId);
                    }
                };

                /// Call App for this action
                AppInvoker.Invoke(invokerAction);

                return Ok();
            }
            catch (Exception exc)
            {
                throw new CustomAppException($"Exception during OnObjectPropertyModified (propertyId = {request.PropertyId.ToString()}, personId = {request.PersonId.ToString()})", exc);
            }
            
        }

        [HttpPost]
        [Route("OnObjectMoving")]
        public IHttpActionResult OnObjectMoving([FromBody] OnObjectMovingRequest request)
        {
            /// Default result
            var result = new ObjectMoveResult
            {
                Message = string.Empty
            };
            try
            {
                /// Prepare empty result for action for Invoker
                Tuple<bool, string> tupleResult = null;
                var errors = new List<Tuple<bool, string>>();
                /// Action for Invoker
                System.Action<IObjectMoveAutoAction> invokerAction = delegate (IObjectMoveAutoAction action)
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        ApiUtils.SetCurrentUser(request.PersonId);

                        tupleResult = action.OnObjectMoving(scope.LegacyConnection, request.ObjectId, request.NewParentObjectId, request.PersonId);
                        // Same rule as the property check: only results whose Item1 is false are
                        // kept, and their messages are joined below.
                        if (tupleResult.Item1 == false)
                        {
                            errors.Add(tupleResult);
                        }
                    }
                };

                /// Call App for this action
                AppInvoker.Invoke(invokerAction);

                /// Set response
                if (errors.Any())
                {
                    result.Success = false;
                    foreach (Tuple<bool, string> tmpTuple in errors)
                    {
                        result.Message += tmpTuple.Item2 + "<br/>";
                    }
                }
                else
                {
                    result.Success = true;
                }
            }
            catch (Exception exc)
            {
                throw new CustomAppException($"Exception during OnObjectMoving (objectId = {request.ObjectId.ToString()}, newParentObjectId = {request.NewParentObjectId.ToString()}, personId = {request.PersonId.ToString()})", exc);
            }

            return Ok(result);
        }

        [HttpPost]
        [Route("OnObjectMoved")]
        public IHttpActionResult OnObjectMoved([FromBody]OnObjectMovedRequest request)
        {
            try
            {
                /// Action for Invoker
                System.Action<IObjectMoveAutoAction> invokerAction = delegate (IObjectMoveAutoAction action)
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        ApiUtils.SetCurrentUser(request.PersonId);
                        // Passes the old parent id, whereas OnObjectMoving passes the new one.
                        action.OnObjectMoved(scope.LegacyConnection, request.ObjectId, request.OldParentObjectId, request.PersonId);
                    }
                };

                /// Call App for this action
                AppInvoker.Invoke(invokerAction);

                return Ok();
            }
            catch (Exception exc)
            {
                throw new CustomAppException($"Exception during OnObjectMoved (objectId = {request.ObjectId.ToString()}, oldParentObjectId = {request.OldParentObjectId.ToString()}, personId = {request.PersonId.ToString()})", exc);
            }
        }
    }
}
