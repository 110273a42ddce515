/*
 * Exposes the AM routes for object-property and object-move events. Each route passes a callback
 * through the base Invoke, so the app invoker runs it against the custom apps that CertifiedMode
 * allows. The "-ing" endpoints gather failure messages from the apps into one result that tells
 * the caller whether the change may proceed. The "-ed" endpoints only notify the apps and answer
 * 200. Each callback opens its own connection scope and sets the current user from the request's
 * PersonId before calling the app, and any exception is logged to the tenant diagnostics log with
 * the request's identifiers and rethrown as CustomAppException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Internal;
using Mimerex.Apps.API;
using Mimerex.Apps;
using Mimerex.CustomApps.WebService.AAD;
using Microsoft.AspNetCore.Mvc;
using Mimerex.Global;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.CustomApps.WebService.Exceptions;

namespace Mimerex.CustomApps.WebService.Controllers
{
    [AADAuthorize]
    [Route("AM")]
    public class AMCustomAppsController : BaseController
    {
        /// <summary>
        /// When true, this flips the choice CertifiedMode makes in the branch where all-application
        /// processing is off. It starts false, and being internal, only this assembly can set it.
        /// </summary>
        internal bool NestedCallMode { get; set; } = false;
        /// <summary>
        /// Evaluated on each access, so every endpoint reads the current tenant property and module
        /// activation. With the property on, only the certified-apps module matters and
        /// NestedCallMode is ignored. With it off, an activated module and NestedCallMode false
        /// give CertifiedAppsOnly, while NestedCallMode true gives AllApps; with the module
        /// inactive, the two results swap.
        /// </summary>
        IAppInvoker.CertifiedAppsMode CertifiedMode
        {
            get
            {
                if (DbProperty.CustomApps_ProcessAllApplications)
                {
                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.MimerexCertifiedApps))
                        return IAppInvoker.CertifiedAppsMode.AllApps;
                    return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
                }
                else
                {
                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.MimerexCertifiedApps))
                    {
                        if (!NestedCallMode)
                            return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
                        return IAppInvoker.CertifiedAppsMode.AllApps;
                    }
                    else
                    {
                        if (!NestedCallMode)
                            return IAppInvoker.CertifiedAppsMode.AllApps;
                        return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
                    }
                }
            }
        }

        [HttpPost]
        [Route("IsInterfaceActivated")]
        public IActionResult IsInterfaceActivated([FromBody] IsInterfaceActivatedRequest request)
        {
            // Builds an assembly-qualified name in the Mimerex.Apps.API namespace of the
            // Mimerex.Apps assembly; for Name "IEntityTab" this is "Mimerex.Apps.API.IEntityTab,
            // Mimerex.Apps". Type.GetType returns null rather than throwing when no such type
            // exists, hence the null check.
            Type t = Type.GetType("Mimerex.Apps.API." + request.Name + ", Mimerex.Apps");
            if (t == null)
                throw new CustomAppException($"Type '{request.Name}' was not found.");
            if (!t.IsInterface)
                throw new CustomAppException($"Type '{request.Name}' is not an interface.");
            // For an interface, GetInterfaces lists the interfaces it inherits, so the name must
            // denote an interface deriving from ICustomWS, the same constraint Invoke places on
            // its type argument.
            if (!t.GetInterfaces().Contains(typeof(ICustomWS)))
                throw new CustomAppException($"Type '{request.Name}' is not valid Mimerex Custom Apps interface.");

            return new JsonResult(AppInvoker.IsInterfaceActivated(t, CertifiedMode));
        }

        [HttpPost]
        [Route("IObjectPropertyAutoAction_OnObjectPropertyModifying")]
        public IActionResult IObjectPropertyAutoAction_OnObjectPropertyModifying([FromBody] OnObjectPropertyModifyingRequest request)
        {
            // Message starts empty so that a successful result carries an empty string rather than
            // null.
            ObjectPropertyModifyResult res = new ObjectPropertyModifyResult { Message = string.Empty };
            try
            {
                // Shared by every app callback, and each app that rejects the change adds its
                // message here.
                List<string> errors = new List<string>();
                Invoke<IObjectPropertyAutoAction>(
                    action =>
                    {
                        using (var cookies = MimerexContext.GetConnectionScope())
                        {
                            ApiUtils.SetCurrentUser(request.PersonId);

                            ObjectPropertyModifyResult value = action.OnObjectPropertyModifying(
                                new ObjectPropertyEventArgs(
                                    request.ObjectId,
                                    request.PropertyKindId,
                                    request.PersonId,
                                    request.NewValue));

                            // Only failed results are kept, and a successful app's message is
                            // dropped.
                            if (!value.Success)
                            {
                                errors.Add(value.Message);
                            }
                        }
                    }, CertifiedMode);

                // One rejecting app is enough to fail the whole result. Messages are joined with
                // "<br/>" and no trailing separator, so "A" and "B" give "A<br/>B".
                if (errors.Any())
                {
                    res.Success = false;
                    res.Message = string.Join("<br/>", errors);
                }
                else
                {
                    res.Success = true;
                }
            }
            catch (Exception ex)
            {
                // The message carries every request field, so both the log entry and the wrapped
                // exception identify which change failed.
                string errorMessage = $"Exception during {"OnObjectPropertyModifying"} (objectId = {request.ObjectId.ToString()}, propertyKindId = {request.PropertyKindId.ToString()}, personId = {request.PersonId.ToString()}, newValue = {(request.NewValue).ToString()})";
                TenantDiagnosticsLog.Get().Error(ex, errorMessage);
                throw new CustomAppException(errorMessage, ex);
            }
            return new JsonResult(res);
        }

        [HttpPost]
        [Route("IObjectPropertyAutoAction_OnObjectPropertyModified")]
        public IActionResult IObjectPropertyAutoAction_OnObjectPropertyModified([FromBody] OnObjectPropertyModifiedRequest request)
        {
            try
            {
                Invoke<IObjectPropertyAutoAction>(
                    action =>
                    {
                        using (var cookies = MimerexContext.GetConnectionScope())
                        {
                            ApiUtils.SetCurrentUser(request.PersonId);

                            action.OnObjectPropertyModified(
                                new ObjectPropertyEventArgs(
                                    request.ObjectId,
                                    request.PropertyKindId,
                                    request.PersonId,
                                    request.NewValue));
                        }
                    }, CertifiedMode);
                // Answers a bare 200 with no body, and nothing from the apps is passed back for
                // this notification.
                return new StatusCodeResult(200);
            }
            catch (Exception ex)
            {
                string errorMessage = $"Exception during {"OnObjectPropertyModified"} (objectId = {request.ObjectId.ToString()}, propertyKindId = {request.PropertyKindId.ToString()}, personId = {request.PersonId.ToString()})";
                TenantDiagnosticsLog.Get().Error(ex, errorMessage);
                throw new CustomAppException(errorMessage, ex);
            }
        }

        [HttpPost]
        [Route("IObjectMoveAutoAction_OnObjectMoving")]
        public IActionResult IObjectMoveAutoAction_OnObjectMoving([FromBody] OnObjectMovingRequest request)
        {
            // Message starts empty because the failure branch below appends to it with +=.
            ObjectMoveResult res = new ObjectMoveResult { Message = string.Empty };
            try
            {
                // Keeps the whole tuple from each rejecting app: Item1 is the app's verdict and
                // Item2 its message.
                List<Tuple<bool, string>> errors = new List<Tuple<bool, string>>();
                Invoke<IObjectMoveAutoAction>(
                    action =>
                    {
                        using (IConnectionScope cookies = MimerexContext.GetConnectionScope())
                        {
                            ApiUtils.SetCurrentUser(request.PersonId);

                            // Unlike the property hooks, the move hooks receive the scope's
                            // LegacyConnection directly, along with the raw ids.
                            Tuple<bool, string> value = action.OnObjectMoving(cookies.LegacyConnection, request.ObjectId, request.NewParentObjectId, request.PersonId);

                            if (!value.Item1)
                            {
                                errors.Add(value);
                            }
                        }
                    }, CertifiedMode);

                // Each message is appended with "<br/>" after it, so the result keeps a trailing
                // separator: "A" and "B" give "A<br/>B<br/>". This differs from the join used for
                // property modification.
                if (errors.Any())
                {
                    res.Success = false;
                    foreach (Tuple<bool, string> err in errors)
                    {
                        res.Message += $"{err.Item2}<br/>";
                    }
                }
                else
                {
                    res.Success = true;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $"Exception during {"OnObjectMoving"} (objectId = {request.ObjectId.ToString()}, newParentObjectId = {request.NewParentObjectId.ToString()}, personId = {request.PersonId.ToString()})";
                TenantDiagnosticsLog.Get().Error(ex, errorMessage);
                throw new CustomAppException(errorMessage, ex);
            }
            return new JsonResult(res);
        }

        [HttpPost]
        [Route("IObjectMoveAutoAction_OnObjectMoved")]
        public IActionResult IObjectMoveAutoAction_OnObjectMoved([FromBody] OnObjectMovedRequest request)
        {
            try
            {
                Invoke<IObjectMoveAutoAction>(
                    action =>
                    {
                        using (IConnectionScope cookies = MimerexContext.GetConnectionScope())
                        {
                            ApiUtils.SetCurrentUser(request.PersonId);

                            // The apps receive OldParentObjectId, not the new parent, so they
                            // learn where the object came from.
                            action.OnObjectMoved(cookies.LegacyConnection, request.ObjectId, request.OldParentObjectId, request.PersonId);
                        }
                    }, CertifiedMode);
                return new StatusCodeResult(200);
            }
            catch (Exception ex)
            {
                string errorMessage = $"Exception during {"OnObjectMoved"} (objectId = {request.ObjectId.ToString()}, oldParentObjectId = {request.OldParentObjectId.ToString()}, personId = {request.PersonId.ToString()})";
                TenantDiagnosticsLog.Get().Error(ex, errorMessage);
                throw new CustomAppException(errorMessage, ex);
            }
        }
    }
}
