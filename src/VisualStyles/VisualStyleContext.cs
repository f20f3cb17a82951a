using System;
using Skybound.VisualStyles.Subclasses;
using System.Windows.Forms;

namespace Skybound.VisualStyles
{
    /// <summary>
    /// Provides a context for painting using visual styles.
    /// </summary>
    public abstract class VisualStyleContext : IDisposable
    {
        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive a context.
        /// </summary>
        internal VisualStyleContext()
        {
        }

        /// <summary>
        /// Creates a new <see cref="VisualStyleContext"/> that can be used 
        /// to paint within a visual style context.
        /// </summary>
        public static VisualStyleContext Create()
        {
            // if themes aren't supported, return a null context
            if (!OSFeature.Feature.IsPresent(OSFeature.Themes)) return new NullVisualStyleContext();

            // if we don't have permission to call unmanaged code, return a null context
            try
            {
                // The Demand throws SecurityException when a caller lacks unmanaged-code
                // permission. The catch then returns the context that does nothing.
                new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode).Demand();
                return new EnterThemeScopeObject();
            }
            catch (System.Security.SecurityException) { return new NullVisualStyleContext(); }
        }

        /// <summary>
        /// Returned when themes or permissions are missing. Dispose has nothing to release.
        /// </summary>
        internal class NullVisualStyleContext : VisualStyleContext
        {
            public override void Dispose()
            {

            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources of the context.
        /// </summary>
        public abstract void Dispose();

        #endregion
    }
}
