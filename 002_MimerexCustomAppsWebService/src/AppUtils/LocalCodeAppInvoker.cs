using Mimerex.Apps;
using Mimerex.Apps.API;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.Custom.Apps.WebService.AppUtils
{
    /// <summary>
    /// App_Code automatic calling invoker.
    /// </summary>
    class LocalCodeAppInvoker : IAppInvoker
    {
        /// <summary>
        /// Invoke specific interface with lambda function.
        /// </summary>
        /// <param name="call">Lambda function with T parameter.</param>
        public void Invoke<T>(Action<T> call) where T : ICustomWS
        {
            // A new instance of each class is created for every call, so no state is kept between
            // requests.
            foreach (var customizationClass in GetCustomizationClasses<T>())
            {
                try
                {
                    call(customizationClass);
                }
                catch (NotImplementedException) { }
            }
        }

        /// <summary>
        /// Return all instances of classes with given interface.
        /// </summary>
        /// <typeparam name="InterfaceType">Type of interface.</typeparam>
        /// <returns>Enumeration of found objects.</returns>
        private IEnumerable<InterfaceType> GetCustomizationClasses<InterfaceType>()
        {
            var classes = new List<Type>();
            // Only assemblies whose name starts with App_Code are searched, and only those already
            // loaded in the AppDomain.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(asm => asm.FullName.StartsWith("App_Code")))
            {
                // Only types that implement the interface directly or through inheritance are
                // found; they still need a public parameterless constructor.
                var foundClasses = from type in assembly.GetTypes()
                                   where type.GetInterfaces().Contains(typeof(InterfaceType))
                                   select type;
                classes.AddRange(foundClasses);
            }

            // The sequence is lazy, so instances are created while Invoke is iterating, and a
            // failing constructor throws at that point.
            return classes.Select(FoundClass => (InterfaceType)Activator.CreateInstance(FoundClass));
        }

        public bool IsInterfaceActivated(Type interfaceType)
        {
            throw new NotSupportedException();
        }
    }
}
