/*
 * Covers one library software product at a time: creating or updating it, reading it, checking its
 * certification, managing the components of a package product, changing its status, deleting it
 * and replacing it with a certified product. Each call is resolved to the product service and its
 * result, where there is one, comes back unchanged.
 */
using System;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Static facade over IProductService (software products of the library). Every member
    /// forwards its arguments through ActionInvoker, so the module and permission checks rest
    /// with the service.
    /// </summary>
    public static class Product
    {
        public static int CreateOrUpdate(tblProduct product)
        {
            // The int the service returns for the stored product is passed back as is.
            return ActionInvoker<IProductService>.InvokeAction(service => service.CreateOrUpdate(product));
        }

        public static void AddCustomProductToValidationQueueTable(int productId)
        {
            ActionInvoker<IProductService>.InvokeAction(service => service.AddToValidationQueueTable(productId));
        }

        public static tblProduct GetById(int productId)
        {
            return ActionInvoker<IProductService>.InvokeAction(service => service.GetById(productId));
        }

        public static bool IsCertifiedByMIMEREX(int productId)
        {
            return ActionInvoker<IProductService>.InvokeAction(service => service.IsCertifiedByMIMEREX(productId));
        }

        public static void RemovePackageComponent(int productId, int componentId, int? personId = null)
        {
            // personId is optional and its null default reaches the service as null, the same as
            // in AddPackageComponent.
            ActionInvoker<IProductService>.InvokeAction(service => service.RemovePackageComponent(productId, componentId, personId));
        }

        public static void AddPackageComponent(int productId, int componentId, int? personId = null)
        {
            ActionInvoker<IProductService>.InvokeAction(service => service.AddPackageComponent(productId, componentId, personId));
        }

        public static void Delete(int productId)
        {
            ActionInvoker<IProductService>.InvokeAction(service => service.Delete(productId));
        }

        public static void ChangeStatus(int productId, int status, string approvedVersion, DateTime? willBeRetired)
        {
            // status is a plain int and willBeRetired may be null; both pass through here without
            // any check.
            ActionInvoker<IProductService>.InvokeAction(service => service.ChangeStatus(productId, status, approvedVersion, willBeRetired));
        }

        public static void ReplaceWithCertified(int productId, int newProductId)
        {
            ActionInvoker<IProductService>.InvokeAction(service => service.ReplaceWithCertified(productId, newProductId));
        }
    }
}
