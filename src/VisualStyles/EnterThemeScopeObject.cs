using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Skybound.VisualStyles.Subclasses;
using System.Windows.Forms;

namespace Skybound.VisualStyles
{
    /// <summary>
    /// Provides a scope inside which applications use standard visual styles.
    /// </summary>
    internal class EnterThemeScopeObject : VisualStyleContext
    {
        /// <summary>
        /// Represents the number of times that visual styles have been activated.
        /// </summary>
        internal static int Activations = 0;

        /// <summary>
        /// Represents the status of the activation context.
        /// </summary>
        private IntPtr Cookie;

        /// <summary>
        /// True if the activation context has been created, false otherwise.
        /// </summary>
        private static bool IsCreated;

        /// <summary>
        /// The activation context that is used for all activations.
        /// </summary>
        private static ACTCTX ActivationContext;

        /// <summary>
        /// A handle to the activation context that is used for all activations.
        /// </summary>
        private static IntPtr HActCtx;

        /// <summary>
        /// The path to the temporary manifest, which is created once per application domain.
        /// </summary>
        private static string TemporaryManifestPath;

        /// <summary>
        /// Creates a new thread context to enable visual styles.
        /// </summary>
        public EnterThemeScopeObject()
        {
            // A zero cookie tells Dispose that there is nothing to deactivate.
            Cookie = IntPtr.Zero;    // Initialize to 0 to indicate that the external activation context hasn't been successfully activated
            // Is XP enabled and available?
            if (OSFeature.Feature.IsPresent(OSFeature.Themes))
            {
                if (EnsureActivationContextIsCreated())
                {
                    // Try to activate our activation context for this thread
                    if (ActivateActCtx(HActCtx, out Cookie) == false)
                    {
                        // Activation failed, so make sure the cookie is set to 0 to reflect this
                        Cookie = IntPtr.Zero;
                    }
                    else
                    {
                        // Counts live activations across all scopes, so when the count climbs from
                        // 0 to 1 again after every scope was disposed, the controls are subclassed
                        // again. The count is changed atomically, as scopes live on several threads
                        // and the finalizer thread disposes them.
                        // If this is the first activation, subclass common controls
                        if (Interlocked.Increment(ref Activations) == 1)
                        {
                            ControlSubclass.Initialize();
                        }
                    }

                    // Set theme information based on the theme of this thread
                    ThemeInformation.UpdateThemeInformation();
                }
            }
        }

        /// <summary>
        /// Deactivates the thread context.
        /// </summary>
        ~EnterThemeScopeObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// Deactivates the thread context.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, since the explicit dispose has already done its work.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deactivates the thread context.
        /// </summary>
        /// <param name="disposing">True to dispose managed objects as well as unmanaged objects.</param>
        private void Dispose(bool disposing)
        {
            // Check if the context is currently active
            if (Cookie != IntPtr.Zero)
            {
                // If deactivation throws, the cookie is still cleared and the count still
                // decremented, so the scope is never deactivated twice.
                try
                {
                    // Deactivate context
                    if (DeactivateActCtx(0, Cookie) != false)
                    {
                        // Ensure that the cookie is cleared to ensure we don't try to deactivate twice
                        Cookie = IntPtr.Zero;
                        
                        Interlocked.Decrement(ref Activations);
                    }
                } catch(SEHException)
                {
                    // Even though we failed, cookie is clear to ensure we don't try to deactivate twice
                    Cookie = IntPtr.Zero;

                    Interlocked.Decrement(ref Activations);
                }
            }
        }

        /// <summary>
        /// Creates the activation context.
        /// </summary>
        private bool EnsureActivationContextIsCreated()
        {
            // Serializes creation so that every thread shares one manifest and one context handle.
            lock (typeof(EnterThemeScopeObject))
            {
                // After a failed attempt IsCreated stays false, so the next scope retries with a
                // fresh temporary manifest.
                if (IsCreated == false)
                {
                    CreateTemporaryManifest();

                    // Get our full path to the manifestless .NET assembly
                    string full_path = Path.GetDirectoryName(typeof(object).Assembly.Location);

                    // Create activation context
                    ActivationContext.cbSize = Marshal.SizeOf(typeof(ACTCTX));
                    ActivationContext.lpSource = TemporaryManifestPath;
                    // The directory of the runtime's core library, which Windows searches for
                    // assemblies because of the ASSEMBLY_DIRECTORY_VALID flag set below.
                    ActivationContext.lpAssemblyDirectory = full_path;
                    ActivationContext.dwFlags = ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID;

                    HActCtx = CreateActCtx(ref ActivationContext);
                    // CreateActCtx signals failure with INVALID_HANDLE_VALUE (-1), not zero, so
                    // the handle is compared against -1.
                    IsCreated = (HActCtx != new IntPtr(-1));

                    // Delete temporary manifest if creation failed
                    if (IsCreated == false)
                    {
                        DeleteTemporaryManifest();
                    }
                }
                return IsCreated;
            }
        }

        private static void CreateTemporaryManifest()
        {
            // GetTempFileName creates an empty file with a unique name, which is then overwritten
            // with the manifest.
            TemporaryManifestPath = Path.GetTempFileName();
            
            // Create the temporary manifest
            using (StreamWriter sw = new StreamWriter(TemporaryManifestPath))
            {
                string manifest = "<?xml version='1.0' encoding='UTF-8' standalone='yes' ?>" +
                    "<assembly xmlns='urn:schemas-microsoft-com:asm.v1' manifestVersion='1.0'>" +
                    "<dependency><dependentAssembly>" +
					"<assemblyIdentity type='win32' name='Microsoft.Windows.Common-Controls' version='6.0.0.0' processorArchitecture='"
                    + (IntPtr.Size == 4 ? "X86" : "AMD64")
                    + "' publicKeyToken='6595b64144ccf1df' language='*' />" +
                    "</dependentAssembly></dependency></assembly>";

                sw.Write(manifest);
            }
        }

        private static void DeleteTemporaryManifest()
        {
            if (TemporaryManifestPath == null || !File.Exists(TemporaryManifestPath))
            {
                return;
            }
            File.Delete(TemporaryManifestPath);
	    // Clearing the path makes any later delete a no-op.
	    TemporaryManifestPath = null;	
        }

        /// <summary>
        /// The only purpose of this instance is its finalizer, which deletes the temporary manifest
        /// when the application domain's finalizers run.
        /// </summary>
        private static TypeFinalizer _TypeFinalizer = new TypeFinalizer();

        private class TypeFinalizer
        {
            // Make sure we clean up our temp file for when we return it to the Environment
            ~TypeFinalizer()
            {
                DeleteTemporaryManifest();
            }
        }

        #region API Definitions

        private const int ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID = 0x004;

        /// <summary>
        /// The field order mirrors the native ACTCTX layout, and CharSet.Auto matches the string
        /// marshaling used by the Auto imports below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct ACTCTX
        {
            public int cbSize;
            public uint dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            public ushort lpResourceName;
            public string lpApplicationName;
        }

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr CreateActCtx(ref ACTCTX actctx);

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool DeactivateActCtx(uint dwFlags, IntPtr lpCookie);
        #endregion
    }
} //end namespace
