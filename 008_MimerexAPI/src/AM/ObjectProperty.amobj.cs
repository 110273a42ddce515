using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    public static partial class ObjectProperty
    {
        /// <summary>
        /// Adds the property to the object's class (inheritable or not) and writes its value, as
        /// the current person.
        /// </summary>
        public static void Add(int objectId, int kindId, object value, bool inheritable)
        {
            ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.Add(objectId, kindId, value, inheritable));
        }

        /// <summary>
        /// Whether the person's roles grant <paramref name="right"/> on the property of the object
        /// (KindRight).
        /// </summary>
        public static bool HasObjectPropertyRight(int objectId, int kindId, int personId, PropertyRight.Right right)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.HasObjectPropertyRight(objectId, kindId, personId, right));
        }
    }
}
