/*
 * Reaches members by name, walking from the runtime type up through base types and stopping before
 * object. A null target, or a member that is not found, yields null, which cannot be told apart
 * from a field whose value is null. Call and CallTyped catch an exception thrown by the invoked
 * method and return it as text starting with "EXC: " instead of rethrowing.
 */
using System;
using System.Reflection;

namespace ItemDockFix
{
    // Reflection helpers for reaching MinimapUIController's members.
    internal static class Reflect
    {
        /// <summary>
        /// Static is included, so a static field of that name is found too.
        /// </summary>
        private const BindingFlags All =
            BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.Instance | BindingFlags.Static;

        public static object GetField(object target, string name)
        {
            if (target == null)
            {
                return null;
            }
            Type t = target.GetType();
            // GetField with NonPublic does not see private fields declared on base classes, so
            // each base is checked in turn.
            while (t != null && t != typeof(object))
            {
                FieldInfo fi = t.GetField(name, All);
                if (fi != null)
                {
                    return fi.GetValue(target);
                }
                t = t.BaseType;
            }
            return null;
        }

        public static object Call(object target, string name, params object[] args)
        {
            if (target == null)
            {
                return null;
            }
            Type t = target.GetType();
            while (t != null && t != typeof(object))
            {
                // Name-only lookup; overloaded names go through CallTyped.
                MethodInfo mi = t.GetMethod(name, All);
                if (mi != null)
                {
                    try
                    {
                        return mi.Invoke(target, args);
                    }
                    catch (Exception ex)
                    {
                        // The exception is handed back as a string result, not rethrown.
                        return "EXC: " + ex;
                    }
                }
                t = t.BaseType;
            }
            return null;
        }

        // Same, but with an explicit parameter-type list for overloads.
        public static object CallTyped(object target, string name, Type[] paramTypes, params object[] args)
        {
            if (target == null)
            {
                return null;
            }
            Type t = target.GetType();
            while (t != null && t != typeof(object))
            {
                // Parameter types must match exactly; SelectDockItem is resolved as (int, int).
                MethodInfo mi = t.GetMethod(name, All, null, paramTypes, null);
                if (mi != null)
                {
                    try
                    {
                        return mi.Invoke(target, args);
                    }
                    catch (Exception ex)
                    {
                        return "EXC: " + ex;
                    }
                }
                t = t.BaseType;
            }
            return null;
        }
    }

    /// <summary>
    /// Constants because BepInPlugin attribute arguments must be compile-time values; Guid also
    /// names the Harmony instance.
    /// </summary>
    internal static class PluginInfo
    {
        public const string Guid = "lornedor.etg.itemdockfix";
        public const string Name = "ItemDockFix";
        public const string Version = "1.1.1";
    }
}
