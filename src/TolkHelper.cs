/*
 * Loads Tolk.dll and, if present, NVDA's controller client at runtime with LoadLibraryW, binds
 * their exports to delegates through GetProcAddress, and sends text to whichever route
 * ReportChannel picks. Initialize must complete before Output or Silence do anything, because both
 * return early while initialized is false. The route lives in useDirectNvda: ReportChannel can set
 * it, and a throwing NVDA call clears it. Shutdown unloads Tolk, frees both handles, nulls every
 * delegate and clears initialized.
 */
namespace VI_Millionaire
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Speech through Tolk.dll, with NVDA's own controller client as a direct route.
    /// Both native libraries are loaded at runtime from the game folder, the mods folder,
    /// their UserLibs folders, the mod's own folder or the current directory. The game is
    /// 64-bit, so the 64-bit builds are required.
    /// </summary>
    public static class TolkHelper
    {
        /// <summary>
        /// A handle stays nonzero while its library is mapped. Initialize and TryLoadNvda reuse a
        /// nonzero handle instead of loading again. Shutdown frees the handle and zeroes it.
        /// </summary>
        private static IntPtr tolkHandle = IntPtr.Zero;
        private static IntPtr nvdaHandle = IntPtr.Zero;
        /// <summary>
        /// This is set only at the end of an Initialize that succeeds. Every early return leaves it
        /// false, so a later Initialize call tries again.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Each delegate is null when Bind found no matching export, so every call site checks for
        /// null before invoking.
        /// </summary>
        private static TolkLoadDelegate tolkLoad;
        private static TolkUnloadDelegate tolkUnload;
        private static TolkIsLoadedDelegate tolkIsLoaded;
        private static TolkOutputDelegate tolkOutput;
        private static TolkSilenceDelegate tolkSilence;
        private static TolkDetectScreenReaderDelegate tolkDetectScreenReader;
        private static TolkHasSpeechDelegate tolkHasSpeech;
        private static TolkHasBrailleDelegate tolkHasBraille;
        private static TolkTrySapiDelegate tolkTrySapi;
        private static NvdaTestIfRunningDelegate nvdaTestIfRunning;
        private static NvdaSpeakTextDelegate nvdaSpeakText;
        private static NvdaCancelSpeechDelegate nvdaCancelSpeech;

        /// <summary>
        /// True when Output goes to NVDA's own API. False means routed through Tolk.dll.
        /// </summary>
        private static bool useDirectNvda;

        /// <summary>True when speech can actually be handed off.</summary>
        public static bool IsActive
        {
            // Once the NVDA route is chosen and speakText is bound, this reports active without
            // asking Tolk. Otherwise it asks Tolk_IsLoaded and treats a throw as inactive.
            get
            {
                if (!initialized)
                {
                    return false;
                }

                if (useDirectNvda && nvdaSpeakText != null)
                {
                    return true;
                }

                try
                {
                    return tolkIsLoaded != null && tolkIsLoaded.Invoke();
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>Which screen reader is in use, for the log. Null if none was detected.</summary>
        public static string DetectedScreenReader { get; private set; }

        /// <summary>
        /// The steps run in this order: find Tolk, probe NVDA, load Tolk, bind its exports, call
        /// Tolk_Load, enable SAPI, mark initialized, then pick the route. The NVDA library is
        /// loaded before Tolk, so it can stay mapped even when Tolk fails. Without Tolk, speech
        /// never becomes active.
        /// </summary>
        public static void Initialize()
        {
            if (initialized)
            {
                return;
            }

            // The roots are tried in the order SearchRoots returns them, and the first folder that
            // holds the file wins.
            string tolkPath = FindNativeLibrary("Tolk.dll");
            if (tolkPath == null)
            {
                Log.Error("Tolk.dll was not found. Searched: " + string.Join("; ", SearchRoots()));
                Log.Error("Copy Tolk.dll into the game folder, next to the game executable.");
                return;
            }

            // Optional companion. Failing to load it is not fatal.
            bool nvdaRunning = TryLoadNvda();

            // A library loaded by an earlier attempt is kept, not loaded over.
            if (tolkHandle == IntPtr.Zero) tolkHandle = LoadLibraryW(tolkPath);
            if (tolkHandle == IntPtr.Zero)
            {
                // This is read right after LoadLibraryW because the import sets SetLastError. Any
                // other native call in between could overwrite the code.
                int error = Marshal.GetLastWin32Error();
                Log.Error("Found " + tolkPath + " but could not load it (win32 error " + error + "). " +
                          "This is nearly always a bitness mismatch: the game is 64-bit, so Tolk.dll must be the 64-bit build.");
                return;
            }

            // Bind yields null for a missing export. Only Tolk_Load and Tolk_Output are required,
            // as the next check shows; the rest are used only when present.
            tolkLoad = Bind<TolkLoadDelegate>(tolkHandle, "Tolk_Load");
            tolkUnload = Bind<TolkUnloadDelegate>(tolkHandle, "Tolk_Unload");
            tolkIsLoaded = Bind<TolkIsLoadedDelegate>(tolkHandle, "Tolk_IsLoaded");
            tolkOutput = Bind<TolkOutputDelegate>(tolkHandle, "Tolk_Output");
            tolkSilence = Bind<TolkSilenceDelegate>(tolkHandle, "Tolk_Silence");
            tolkDetectScreenReader = Bind<TolkDetectScreenReaderDelegate>(tolkHandle, "Tolk_DetectScreenReader");
            tolkHasSpeech = Bind<TolkHasSpeechDelegate>(tolkHandle, "Tolk_HasSpeech");
            tolkHasBraille = Bind<TolkHasBrailleDelegate>(tolkHandle, "Tolk_HasBraille");
            tolkTrySapi = Bind<TolkTrySapiDelegate>(tolkHandle, "Tolk_TrySAPI");

            if (tolkLoad == null || tolkOutput == null)
            {
                Log.Error("Tolk.dll loaded but has no Tolk_Load/Tolk_Output export. It is probably not a Tolk build.");
                return;
            }

            try
            {
                // Tolk_Load must run before any other Tolk call. If it throws, initialized stays
                // false but tolkHandle stays loaded, so a retry reuses the handle.
                tolkLoad.Invoke();
            }
            catch (Exception error)
            {
                Log.Error("Tolk_Load threw: " + error.Message);
                return;
            }

            // Let Tolk fall back to SAPI when no screen reader answers.
            try
            {
                // With SAPI enabled, Tolk_DetectScreenReader can report "SAPI". ReportChannel
                // looks for that value when deciding whether to switch to NVDA. A throw here is
                // ignored because SAPI is only a fallback.
                if (tolkTrySapi != null)
                {
                    tolkTrySapi.Invoke(true);
                }
            }
            catch
            {
            }

            // This is reached only when both required exports are bound and Tolk_Load returned
            // normally.
            initialized = true;
            ReportChannel(nvdaRunning);
        }

        public static void Shutdown()
        {
            if (!initialized)
            {
                return;
            }

            // Clearing this first makes Output and Silence return early while teardown is under
            // way.
            initialized = false;
            try
            {
                if (tolkUnload != null)
                {
                    tolkUnload.Invoke();
                }
            }
            catch (Exception error)
            {
                Log.Warn("Tolk_Unload threw: " + error.Message);
            }

            // The library is freed only after Tolk_Unload, so the unload code runs while the
            // module is still mapped.
            if (tolkHandle != IntPtr.Zero)
            {
                FreeLibrary(tolkHandle);
                tolkHandle = IntPtr.Zero;
            }

            if (nvdaHandle != IntPtr.Zero)
            {
                FreeLibrary(nvdaHandle);
                nvdaHandle = IntPtr.Zero;
            }

            // These delegates point into memory that has just been freed. Nulling them keeps the
            // null checks elsewhere from calling into it.
            tolkLoad = null;
            tolkUnload = null;
            tolkIsLoaded = null;
            tolkOutput = null;
            tolkSilence = null;
            tolkDetectScreenReader = null;
            tolkHasSpeech = null;
            tolkHasBraille = null;
            tolkTrySapi = null;
            nvdaTestIfRunning = null;
            nvdaSpeakText = null;
            nvdaCancelSpeech = null;
        }

        /// <summary>
        /// Speak through the screen reader. Callers normally go through Speech, not here, so
        /// that utterances are composed and de-duplicated.
        /// </summary>
        public static bool Output(string text, bool interrupt)
        {
            // The result is true only when the route in use reports success. Empty text or an
            // uninitialized helper gives false.
            if (string.IsNullOrEmpty(text) || !initialized)
            {
                return false;
            }

            if (useDirectNvda && nvdaSpeakText != null)
            {
                try
                {
                    // speakText takes no interrupt flag, so interruption is done by cancelling
                    // NVDA's current speech before speaking.
                    if (interrupt && nvdaCancelSpeech != null)
                    {
                        nvdaCancelSpeech.Invoke();
                    }

                    // speakText returns 0 on success, which maps to true here.
                    return nvdaSpeakText.Invoke(text) == 0;
                }
                catch (Exception error)
                {
                    // Route this line, and every one after it, through Tolk instead.
                    Log.Warn("Direct NVDA output failed (" + error.Message + "); falling back to Tolk.");
                    // Control then falls through to Tolk with this same text. IsActive and Silence
                    // also go back to the Tolk route from now on.
                    useDirectNvda = false;
                }
            }

            try
            {
                // A missing Tolk_Output binding gives false instead of throwing.
                return tolkOutput != null && tolkOutput.Invoke(text, interrupt);
            }
            catch (Exception error)
            {
                Log.Warn("Tolk_Output threw: " + error.Message);
                return false;
            }
        }

        /// <summary>
        /// On the NVDA route only NVDA's speech is cancelled and Tolk is left alone. Otherwise
        /// Tolk_Silence is called if bound, and its return value and any throw are ignored.
        /// </summary>
        public static void Silence()
        {
            if (!initialized)
            {
                return;
            }

            try
            {
                if (useDirectNvda && nvdaCancelSpeech != null)
                {
                    nvdaCancelSpeech.Invoke();
                    return;
                }

                if (tolkSilence != null)
                {
                    tolkSilence.Invoke();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Load NVDA's own controller client. Returns true when NVDA is running.
        /// </summary>
        private static bool TryLoadNvda()
        {
            // A missing controller client is not logged; the function just reports that NVDA is
            // not running.
            string nvdaPath = FindNativeLibrary("nvdaControllerClient64.dll");
            if (nvdaPath == null)
            {
                return false;
            }

            // As with Tolk, a handle left by an earlier attempt is reused.
            if (nvdaHandle == IntPtr.Zero) nvdaHandle = LoadLibraryW(nvdaPath);
            if (nvdaHandle == IntPtr.Zero)
            {
                Log.Warn("Could not load nvdaControllerClient64.dll (win32 error " + Marshal.GetLastWin32Error() + ").");
                return false;
            }

            nvdaTestIfRunning = Bind<NvdaTestIfRunningDelegate>(nvdaHandle, "nvdaController_testIfRunning");
            nvdaSpeakText = Bind<NvdaSpeakTextDelegate>(nvdaHandle, "nvdaController_speakText");
            nvdaCancelSpeech = Bind<NvdaCancelSpeechDelegate>(nvdaHandle, "nvdaController_cancelSpeech");

            // speakText and cancelSpeech can still be null when this export exists. The route
            // choice checks nvdaSpeakText separately.
            if (nvdaTestIfRunning == null)
            {
                return false;
            }

            try
            {
                // 0 = success, which is the opposite of what the name suggests.
                return nvdaTestIfRunning.Invoke() == 0;
            }
            catch (Exception error)
            {
                Log.Warn("NVDA probe failed: " + error.Message);
                return false;
            }
        }

        /// <summary>
        /// Record which output channel ended up in use, and switch to direct NVDA if Tolk
        /// fell back to SAPI or found no reader while NVDA was running.
        /// </summary>
        private static void ReportChannel(bool nvdaRunning)
        {
            // There are three outcomes. If Tolk is alive and reports "SAPI" while NVDA is running,
            // the NVDA route is used. If Tolk is not alive but NVDA is running, the NVDA route is
            // used and the reader is named "NVDA". In any other case Tolk stays the route.
            bool alive = false;
            try
            {
                alive = tolkIsLoaded != null && tolkIsLoaded.Invoke();
            }
            catch
            {
            }

            if (alive)
            {
                IntPtr readerName = IntPtr.Zero;
                try
                {
                    if (tolkDetectScreenReader != null)
                    {
                        readerName = tolkDetectScreenReader.Invoke();
                    }
                }
                catch
                {
                }

                // The native wide string is copied into a managed string. The pointer itself is
                // not freed here.
                DetectedScreenReader = readerName != IntPtr.Zero
                    ? Marshal.PtrToStringUni(readerName)
                    : null;

                bool speech = false;
                bool braille = false;
                try { speech = tolkHasSpeech != null && tolkHasSpeech.Invoke(); } catch { }
                try { braille = tolkHasBraille != null && tolkHasBraille.Invoke(); } catch { }

                Log.Info("Screen reader: " + (DetectedScreenReader ?? "unknown") +
                         " (speech " + speech + ", braille " + braille + ").");

                // This is an exact, case-sensitive match on the name Tolk returned.
                if (DetectedScreenReader == "SAPI" && nvdaRunning && nvdaSpeakText != null)
                {
                    Log.Info("Tolk fell back to SAPI while NVDA is running; switching to direct NVDA output.");
                    useDirectNvda = true;
                }

                return;
            }

            if (nvdaRunning && nvdaSpeakText != null)
            {
                Log.Info("Tolk detected no screen reader, but NVDA is running; using direct NVDA output.");
                useDirectNvda = true;
                DetectedScreenReader = "NVDA";
                return;
            }

            Log.Warn("No screen reader detected. Start NVDA or JAWS before the game, otherwise Tolk falls back to SAPI and speech may be silent.");
        }

        /// <summary>
        /// GetProcAddress finds the export by name, and the marshaller wraps the address as a T. A
        /// missing export gives null, and so does a T that is not the matching delegate type,
        /// because of the as cast.
        /// </summary>
        private static T Bind<T>(IntPtr library, string name) where T : class
        {
            IntPtr address = GetProcAddress(library, name);
            if (address == IntPtr.Zero)
            {
                return null;
            }

            return Marshal.GetDelegateForFunctionPointer(address, typeof(T)) as T;
        }

        /// <summary>
        /// The first root that holds the file wins. Null or empty roots are skipped, and a root
        /// that makes Path.Combine or File.Exists throw is passed over. The full path is returned
        /// so LoadLibraryW loads this exact file and does not rely on the system's DLL search.
        /// </summary>
        private static string FindNativeLibrary(string fileName)
        {
            string[] roots = SearchRoots();
            for (int i = 0; i < roots.Length; i++)
            {
                string root = roots[i];
                if (string.IsNullOrEmpty(root))
                {
                    continue;
                }

                try
                {
                    string candidate = Path.Combine(root, fileName);
                    if (File.Exists(candidate))
                    {
                        return Path.GetFullPath(candidate);
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// As an example, a mod assembly at G\Mods\Mod.dll gives modDirectory G\Mods and
        /// modsDirectory G. A Unity dataPath of G\Game_Data gives gameDirectory G. Each lookup that
        /// fails leaves its entry null.
        /// </summary>
        private static string[] SearchRoots()
        {
            string modDirectory = null;
            try
            {
                modDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            catch
            {
            }

            string modsDirectory = null;
            try
            {
                if (!string.IsNullOrEmpty(modDirectory))
                {
                    modsDirectory = Path.GetFullPath(Path.Combine(modDirectory, ".."));
                }
            }
            catch
            {
            }

            string gameDirectory = null;
            try
            {
                // On Windows, Unity's dataPath is the _Data folder beside the executable, so its
                // parent is the game folder.
                string dataPath = UnityEngine.Application.dataPath;
                if (!string.IsNullOrEmpty(dataPath))
                {
                    gameDirectory = Path.GetFullPath(Path.Combine(dataPath, ".."));
                }
            }
            catch
            {
            }

            // The entries are in priority order and any of them can be null. Null entries are
            // dropped by FindNativeLibrary, and the whole array is also written to the error log
            // when Tolk is missing.
            return new[]
            {
                gameDirectory,
                modsDirectory,
                gameDirectory != null ? Path.Combine(gameDirectory, "UserLibs") : null,
                modsDirectory != null ? Path.Combine(modsDirectory, "UserLibs") : null,
                modDirectory,
                Environment.CurrentDirectory
            };
        }

        /// <summary>
        /// SetLastError is what lets Marshal.GetLastWin32Error report why a load failed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryW([MarshalAs(UnmanagedType.LPWStr)] string lpLibFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hLibModule);

        /// <summary>
        /// Export names are byte strings, so the lookup name is marshalled as ANSI.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// Every native signature is declared Cdecl so the delegates match how the exports are
        /// called.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void TolkLoadDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void TolkUnloadDelegate();

        /// <summary>
        /// Tolk returns a one-byte bool. I1 makes the marshaller read one byte instead of the
        /// default four-byte BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool TolkIsLoadedDelegate();

        /// <summary>
        /// The text is passed as a UTF-16 pointer. The interrupt flag is also a one-byte bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool TolkOutputDelegate(
            [MarshalAs(UnmanagedType.LPWStr)] string str,
            [MarshalAs(UnmanagedType.I1)] bool interrupt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool TolkSilenceDelegate();

        /// <summary>
        /// The return value is a pointer to a wide string owned by Tolk. ReportChannel only reads
        /// it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr TolkDetectScreenReaderDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool TolkHasSpeechDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool TolkHasBrailleDelegate();

        /// <summary>This one returns void.</summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void TolkTrySapiDelegate([MarshalAs(UnmanagedType.I1)] bool trySapi);

        /// <summary>Returns 0 when the screen reader is running, which is the inverse of what its name implies.</summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int NvdaTestIfRunningDelegate();

        /// <summary>
        /// The result is an int status where 0 means success, which is how Output tests it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int NvdaSpeakTextDelegate(
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        /// <summary>
        /// The status returned here is ignored by both Output and Silence.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int NvdaCancelSpeechDelegate();
    }
}
