#pragma warning disable 0419
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Markup;

namespace Talderia.Dorsavan.Resources {
    /// <summary>
    /// LocText Extension for easy make link
    /// </summary>
    [ContentProperty("Path")]
    [MarkupExtensionReturnType(typeof(string))]
    public class LocTextExtension : MarkupExtension {
        #region Properties

        /// <summary>
        /// Data Path (sourceKey)
        /// </summary>
        [ConstructorArgument("key")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Path { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Init
        /// </summary>
        public LocTextExtension() {        
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="key"> SourceKey </param>
        public LocTextExtension(string key) {
            this.Path = key;
        }

        #endregion

        #region ProvideValue Methode

        /// <summary>
        /// Provide Markup Value for the data link
        /// </summary>
        /// <param name="serviceProvider"> Service Provider </param>
        /// <returns> Marke Value </returns>
        public override object ProvideValue(IServiceProvider serviceProvider) {
            if (serviceProvider == null) {
                // Without a provider there is no target to inspect, so the extension returns
                // itself and leaves the value unresolved.
                return this;
            }
            // Provide Markup Value
            var provideValueTarget = serviceProvider.GetService(typeof (IProvideValueTarget)) as IProvideValueTarget;
            // return, if no Target found
            if (provideValueTarget == null) {
                return this;
            }
            // Fehler if!
            if (provideValueTarget.TargetObject is Binding) {
                // A Binding asks its properties for values as well, and a fixed looked-up string
                // would be meaningless there, so this is rejected instead of quietly handing over
                // text.
                throw new InvalidOperationException("Use as binding is not supported!");
            }

            var resourceContent = Resources.ResourceManager.GetString(this.Path);
            if (resourceContent == null) {
                // A missing key shows "?" rather than an empty text or an exception, so the layout
                // still loads and the gap can be seen, and the trace line gives the key.
                resourceContent = "?";
                Trace.WriteLine(string.Format("Error: LocText: Not found value for key='{0}'", this.Path));
            }
            // The text runs through the shared Wave.Apply step both when the key was found and
            // when the "?" placeholder is used.
            return Wave.Apply(resourceContent);

        }

        #endregion
    }
}
