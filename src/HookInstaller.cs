/*
 * Patches game methods with static prefix or postfix methods from the mod's own types, naming both
 * the game type and the method as strings that GameReflect resolves at run time. Each Postfix or
 * Prefix call goes through Install, which resolves the game type, lets FindTarget choose exactly
 * one method, finds the static patch method and hands both to the shared Harmony instance. On
 * success Install raises Applied; each failure path raises Skipped, and exceptions thrown by
 * Harmony itself are caught and logged instead of passed on. Calls do not depend on each other, so
 * one failed hook leaves the rest in place.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace VI_Millionaire
{
    /// <summary>
    /// Installs Harmony patches and survives type and method changes, so a new
    /// game build costs us a feature rather than the whole mod.
    /// </summary>
    public sealed class HookInstaller
    {
        /// <summary>
        /// Supplied by the caller; every patch this installer applies goes through this one
        /// instance.
        /// </summary>
        private readonly Harmony harmony;

        /// <summary>
        /// Install raises this on success and Skipped on each failure path.
        /// </summary>
        public int Applied { get; private set; }

        public int Skipped { get; private set; }

        public HookInstaller(Harmony harmony)
        {
            this.harmony = harmony;
        }

        /// <summary>
        /// Lets a caller test for a game type before asking for hooks on it, without raising
        /// Skipped.
        /// </summary>
        public bool TypeExists(string gameTypeName)
        {
            return GameReflect.HasType(gameTypeName);
        }

        /// <summary>
        /// argumentCount picks out one overload when the game declares the same
        /// method name twice.
        /// </summary>
        public bool Postfix(string gameTypeName, string gameMethodName, Type patchType, string patchMethodName, int? argumentCount = null)
        {
            // A failed hook is reported by returning false and raising Skipped, never by throwing.
            return Install(gameTypeName, gameMethodName, patchType, patchMethodName, argumentCount, false);
        }

        public bool Prefix(string gameTypeName, string gameMethodName, Type patchType, string patchMethodName, int? argumentCount = null)
        {
            return Install(gameTypeName, gameMethodName, patchType, patchMethodName, argumentCount, true);
        }

        /// <summary>
        /// Example: Postfix("Foo", "Bar", typeof(P), "After") first resolves the game type named
        /// Foo; a missing type, a missing or ambiguous Bar, or a missing After each returns false.
        /// </summary>
        private bool Install(string gameTypeName, string gameMethodName, Type patchType, string patchMethodName, int? argumentCount, bool prefix)
        {
            string label = gameTypeName + "." + gameMethodName;
            try
            {
                Type gameType = GameReflect.Type(gameTypeName);
                if (gameType == null)
                {
                    Skip(label, "type not found in this build of the game");
                    return false;
                }

                MethodBase target = FindTarget(gameType, gameMethodName, argumentCount, label);
                if (target == null)
                {
                    Skip(label, "method not found");
                    return false;
                }

                // Only static patch methods are looked up, public or not; if the patch type has
                // two methods of that name GetMethod throws, and the catch below turns that into a
                // skip.
                MethodInfo patch = patchType.GetMethod(
                    patchMethodName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                // A missing patch method lies in the mod rather than the game, so it is logged as
                // an error and counted without the feature-off warning that Skip writes.
                if (patch == null)
                {
                    Log.Error("Patch method " + patchType.Name + "." + patchMethodName + " does not exist.");
                    Skipped++;
                    return false;
                }

                HarmonyMethod wrapper = new HarmonyMethod(patch);
                if (prefix)
                {
                    harmony.Patch(target, prefix: wrapper);
                }
                else
                {
                    harmony.Patch(target, postfix: wrapper);
                }

                Applied++;
                Log.Debug("Patched " + label + (prefix ? " (prefix)" : " (postfix)"));
                return true;
            }
            catch (Exception ex)
            {
                // Covers Harmony refusing the patch as well as any reflection failure; the
                // exception type and message become the skip reason.
                Skip(label, ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }

        private MethodBase FindTarget(Type gameType, string methodName, int? argumentCount, string label)
        {
            // Without DeclaredOnly the result can include methods inherited from base types, which
            // is why the loop sorts them into named and inherited; constructors are not returned,
            // so they can never be targeted.
            MethodInfo[] methods = gameType.GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);

            List<MethodInfo> named = new List<MethodInfo>();
            List<MethodInfo> inherited = new List<MethodInfo>();

            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo m = methods[i];
                if (m.Name != methodName)
                {
                    continue;
                }

                // Harmony cannot patch an abstract method, which has no body to
                // patch, so such a method is left out.
                if (m.IsAbstract)
                {
                    continue;
                }

                // Example: with Foo() and Foo(int) on the type, an argument count of 1 keeps only
                // Foo(int); with no count both survive and the check below refuses to choose.
                if (argumentCount != null && m.GetParameters().Length != argumentCount.Value)
                {
                    continue;
                }

                if (m.DeclaringType == gameType)
                {
                    named.Add(m);
                }
                else
                {
                    inherited.Add(m);
                }
            }

            // Prefer a method the game class actually declares, so we do not
            // patch a base class that other game types share.
            List<MethodInfo> chosen = named.Count > 0 ? named : inherited;
            if (chosen.Count == 0)
            {
                return null;
            }

            // Returning null here also makes Install log a second skip, "method not found", for
            // the same label.
            if (chosen.Count > 1)
            {
                Log.Warn(
                    "Skipped " + label + ": " + chosen.Count + " overloads and no argument count"
                    + " given, so which one gets patched would be arbitrary.");
                return null;
            }

            // Reached only when chosen is the inherited list.
            if (named.Count == 0)
            {
                Log.Debug(
                    "Patching " + label + " on its base type " + chosen[0].DeclaringType.Name
                    + "; the patch checks the instance type before acting.");
            }

            return chosen[0];
        }

        private void Skip(string label, string reason)
        {
            Skipped++;
            Log.Warn("Skipped " + label + ": " + reason + ". The feature that uses it is off.");
        }
    }
}
