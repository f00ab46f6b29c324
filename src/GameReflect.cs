/*
 * Finds game types by name across the loaded assemblies and reads, writes and calls their members
 * through reflection, including private ones. Type caches each type it finds and serves the other
 * lookups. Field, Property and FindMethod walk the base types one level at a time, because the
 * binding flags keep each lookup to the declaring type. Each public query catches its own failures
 * and logs them through Log.Exception. Alive, IsLive and IsVisible add one test each on top of the
 * last, to separate destroyed, inactive and disabled engine objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace VI_Millionaire
{
    /// <summary>
    /// Reaches the game's own objects by name. Every query answers with the caller's fallback (or
    /// null, false, "") when the object, the type or the member is missing, so nothing here throws
    /// into a screen or a hook.
    /// </summary>
    public static class GameReflect
    {
        /// <summary>
        /// DeclaredOnly keeps each lookup to one type; the callers walk BaseType themselves, which
        /// is how private members declared on a base class are reached, since reflection never
        /// returns those from a derived type.
        /// </summary>
        private const BindingFlags InstanceMembers =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// FlattenHierarchy adds public and protected statics of base types; private statics
        /// declared on a base type are still not found by GetStatic.
        /// </summary>
        private const BindingFlags StaticMembers =
            BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        /// <summary>Only found types are cached, so a type from an assembly loaded later is still found.</summary>
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>
        /// The name must be what Assembly.GetType expects, namespace included, for example
        /// "UIController" for a type in the global namespace; the first assembly in load order that
        /// has it wins.
        /// </summary>
        public static Type Type(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            Type found;
            if (types.TryGetValue(name, out found)) return found;

            // A name that was never found costs a scan of every loaded assembly on each call.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // An assembly that throws while it is searched counts as not having the type, and
                // the scan goes on.
                try { found = assembly.GetType(name, false); }
                catch { found = null; }
                if (found == null) continue;

                types[name] = found;
                return found;
            }

            return null;
        }

        public static bool HasType(string name)
        {
            return Type(name) != null;
        }

        /// <summary>True when the object's type, or one of its base types, has the given name.</summary>
        public static bool IsInstanceOf(object obj, string typeName)
        {
            if (obj == null) return false;
            // Both the short and the full name are compared exactly and case-sensitively;
            // interfaces are not checked.
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
                if (t.Name == typeName || t.FullName == typeName) return true;

            return false;
        }

        public static FieldInfo Field(Type type, string name)
        {
            // A null type makes the loop run zero times and gives null.
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, InstanceMembers);
                if (field != null) return field;
            }

            return null;
        }

        private static PropertyInfo Property(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, InstanceMembers);
                // Indexers are skipped, so the name "Item" never resolves to an indexer.
                if (property != null && property.GetIndexParameters().Length == 0) return property;
            }

            return null;
        }

        /// <summary>An instance field or property of any visibility, on the type or a base type.</summary>
        public static object GetMember(object obj, string name)
        {
            if (obj == null || string.IsNullOrEmpty(name)) return null;

            try
            {
                // Fields are searched before properties on the whole chain, so a base-class field
                // wins over a derived property of the same name.
                FieldInfo field = Field(obj.GetType(), name);
                if (field != null) return field.GetValue(obj);

                PropertyInfo property = Property(obj.GetType(), name);
                // A property without a getter gives null, as a missing one does.
                if (property != null && property.CanRead) return property.GetValue(obj, null);
            }
            catch (Exception ex)
            {
                Log.Exception("GameReflect.GetMember(" + name + ")", ex);
            }

            return null;
        }

        public static T Get<T>(object obj, string name, T fallback)
        {
            object value = GetMember(obj, name);
            // There is no conversion: a null value, or an int member read as Get<long>, gives the
            // fallback.
            return value is T ? (T)value : fallback;
        }

        public static bool Set(object obj, string name, object value)
        {
            if (obj == null || string.IsNullOrEmpty(name)) return false;

            try
            {
                FieldInfo field = Field(obj.GetType(), name);
                if (field != null)
                {
                    // The value is converted to the field's type first; see Convert.
                    field.SetValue(obj, Convert(value, field.FieldType));
                    return true;
                }

                PropertyInfo property = Property(obj.GetType(), name);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(obj, Convert(value, property.PropertyType), null);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed conversion, such as "abc" into an int field, lands here and gives
                // false.
                Log.Exception("GameReflect.Set(" + name + ")", ex);
            }

            return false;
        }

        private static object Convert(object value, Type target)
        {
            if (value == null || target.IsInstanceOfType(value)) return value;
            // Enum.ToObject takes an integral value, so 2 set on a Lifeline field gives
            // PHONE_A_FRIEND; a string value throws and Set reports false.
            if (target.IsEnum) return Enum.ToObject(target, value);
            // The invariant culture makes a string such as "1.5" convert the same whatever the
            // system's locale.
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static IList GetList(object obj, string name)
        {
            // Arrays count as well as lists, since both implement IList; any other collection
            // gives null.
            return GetMember(obj, name) as IList;
        }

        public static object GetListItem(object obj, string name, int index)
        {
            IList list = GetList(obj, name);
            // An index out of range gives null instead of throwing.
            if (list == null || index < 0 || index >= list.Count) return null;
            return list[index];
        }

        public static int ListCount(object obj, string name)
        {
            IList list = GetList(obj, name);
            return list == null ? 0 : list.Count;
        }

        /// <summary>
        /// The text a string, a UI text or anything with a text member holds, trimmed at its ends
        /// only, so its line breaks stay.
        /// </summary>
        public static string TextOf(object obj)
        {
            // The Alive test comes first, so a destroyed text component reads as "".
            if (!Alive(obj)) return "";

            string text = obj as string;
            // Only a member named exactly "text" whose value is a string counts; any other value
            // gives "".
            if (text == null) text = GetMember(obj, "text") as string;
            return text == null ? "" : text.Trim();
        }

        public static string TextField(object obj, string name)
        {
            return TextOf(GetMember(obj, name));
        }

        /// <summary>Not null, and not an engine object that has been destroyed.</summary>
        public static bool Alive(object obj)
        {
            if (obj == null) return false;
            UnityEngine.Object engineObject = obj as UnityEngine.Object;
            // Unity's == reports a destroyed object as null. ReferenceEquals separates a
            // non-engine object, whose cast is a real null and counts as alive, from a destroyed
            // engine object, which fails the second test.
            return ReferenceEquals(engineObject, null) || engineObject != null;
        }

        /// <summary>Alive, and for an engine object its game object is active in the scene.</summary>
        public static bool IsLive(object obj)
        {
            if (!Alive(obj)) return false;

            UnityEngine.GameObject gameObject = obj as UnityEngine.GameObject;
            // activeInHierarchy makes an object under an inactive parent count as not live, even
            // when it is active itself.
            if (!ReferenceEquals(gameObject, null)) return gameObject.activeInHierarchy;

            UnityEngine.Component component = obj as UnityEngine.Component;
            if (!ReferenceEquals(component, null)) return component.gameObject.activeInHierarchy;

            // Non-engine objects, and engine objects that are neither game objects nor components,
            // count as live once alive.
            return true;
        }

        /// <summary>Live, and for a behaviour also enabled, so a switched-off graphic reads as hidden.</summary>
        public static bool IsVisible(object obj)
        {
            if (!IsLive(obj)) return false;

            UnityEngine.Behaviour behaviour = obj as UnityEngine.Behaviour;
            // A component that is not a Behaviour, such as a Transform, has no enabled flag and
            // counts as visible while it is live.
            return ReferenceEquals(behaviour, null) || behaviour.enabled;
        }

        /// <summary>An instance of the game type whose game object is active in the scene.</summary>
        public static object FindActive(string typeName)
        {
            Type type = Type(typeName);
            if (type == null) return null;

            try
            {
                // Unity searches only active objects here and does not say which one it returns
                // when several exist.
                UnityEngine.Object found = UnityEngine.Object.FindObjectOfType(type);
                // Unity's == turns a destroyed but still referenced result into a plain null.
                return found == null ? null : found;
            }
            catch (Exception ex)
            {
                Log.Exception("GameReflect.FindActive(" + typeName + ")", ex);
                return null;
            }
        }

        public static T GetStatic<T>(string typeName, string name, T fallback = default(T))
        {
            Type type = Type(typeName);
            if (type == null) return fallback;

            try
            {
                FieldInfo field = type.GetField(name, StaticMembers);
                // A property is looked for only when no field of that name exists.
                PropertyInfo property = field == null ? type.GetProperty(name, StaticMembers) : null;
                object value = field != null ? field.GetValue(null) : property != null ? property.GetValue(null, null) : null;
                // As in Get, the value is not converted: a value of another type, or no member,
                // gives the fallback.
                if (value is T) return (T)value;
            }
            catch (Exception ex)
            {
                Log.Exception("GameReflect.GetStatic(" + typeName + "." + name + ")", ex);
            }

            return fallback;
        }

        /// <summary>Calls the method that takes this many arguments; false when there is none or it throws.</summary>
        public static bool Invoke(object obj, string method, params object[] args)
        {
            object result;
            // True means only that a method was found and ran; its return value, null or void
            // included, is dropped.
            return TryInvoke(obj, method, args, out result);
        }

        public static T InvokeResult<T>(object obj, string method, T fallback, params object[] args)
        {
            object result;
            if (!TryInvoke(obj, method, args, out result)) return fallback;
            // A void method gives a null result and so the fallback.
            return result is T ? (T)result : fallback;
        }

        private static bool TryInvoke(object obj, string method, object[] args, out object result)
        {
            result = null;
            if (obj == null || string.IsNullOrEmpty(method)) return false;
            // A null array, as from Invoke(obj, "M", null), is treated as no arguments and matches
            // methods that take none.
            if (args == null) args = new object[0];

            try
            {
                MethodInfo target = FindMethod(obj.GetType(), method, args);
                if (target == null) return false;

                result = target.Invoke(obj, args);
                return true;
            }
            catch (Exception ex)
            {
                // Reflection wraps an exception thrown inside the called method in
                // TargetInvocationException; unwrapping it logs the game's own exception.
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Log.Exception("GameReflect.Invoke(" + method + ")", cause);
                return false;
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            // The first method that fits wins, searching from the most derived type down; the
            // order among overloads of one type is whatever GetMethods returns.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo candidate in t.GetMethods(InstanceMembers))
                {
                    if (candidate.Name != name) continue;

                    ParameterInfo[] parameters = candidate.GetParameters();
                    // Optional parameters and params arrays are not filled in, so the argument
                    // count must equal the parameter count exactly.
                    if (parameters.Length != args.Length) continue;

                    // Null fits only a parameter that is not a value type, so it never fits a
                    // Nullable parameter. A value fits only by assignability, with no numeric
                    // widening: a boxed int does not fit a float parameter, and ref or out
                    // parameters never fit.
                    bool fits = true;
                    for (int i = 0; i < parameters.Length && fits; i++)
                        fits = args[i] == null
                            ? !parameters[i].ParameterType.IsValueType
                            : parameters[i].ParameterType.IsInstanceOfType(args[i]);

                    if (fits) return candidate;
                }
            }

            return null;
        }
    }
}
