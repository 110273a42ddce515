/*
 * Creates a grid from its type name for a person. The name is resolved through reflection and
 * checked to be a WebGrid, and the type's role attribute, if any, is checked against the current
 * person. The grid is then instantiated with the additional parameters and its saved state is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Models.Grid
{
    public class GridFactory
    {
        public static void Register(WebGrid grid)
        {
        }

        public static WebGrid Create(string className, int personId, Dictionary<string, string> additionalParams = null)
        {
            additionalParams ??= [];

            // An unknown name gives a null type, which fails the WebGrid check, so the method
            // returns null instead of throwing.
            var type = Type.GetType(className);
            if (!typeof(WebGrid).IsAssignableFrom(type))
                return null;

            var currentPerson = DIContainerAccessor.Get<ICurrentPersonService>();
            var attribute = type.GetCustomAttribute<AccessAuthorizeAttribute>();
            if (attribute is not null && !attribute.CheckRoles(currentPerson))
                throw new UnauthorizedAccessException($"User {currentPerson.GetCurrentPerson()?.sPerson} does not have required roles.");

            // The type needs a constructor that takes the parameter dictionary. The state string
            // is read only after construction and passed to LoadState, as null when absent.
            var grid = (WebGrid)Activator.CreateInstance(type, additionalParams);
            if (additionalParams.TryGetValue("statestring", out var stateString))
                additionalParams.Remove("statestring");
            grid.LoadState(personId, stateString);
            return grid;
        }
    }
}
