/*
 * Lazily creates shared translation and data stores, choosing writable implementations only in
 * WorkTypeEditor app mode and read-only ones otherwise. Translations returns an installed
 * interceptor instead of the real store while one is active. InterceptTranslations installs that
 * interceptor and returns a disposable that removes it, so callers should dispose it to restore
 * normal lookups.
 */
#region Using Directives

using Dental.Utils.Core;
using Dental.Utils.WorkTypes.ExternalResources.Helpers;
using Dental.Utils.WorkTypes.ExternalResources.Implementations;
using Dental.Utils.WorkTypes.ExternalResources.Interfaces;
using System;

#endregion Using Directives

namespace Dental.Utils.WorkTypes.ExternalResources
{
    public static class ExternalResourceHandler
    {
        /// <summary>
        /// Process-wide state: _interceptor is non-null only between an InterceptTranslations call
        /// and disposal of its result.
        /// </summary>
        private static IExternalTranslation _translations, _interceptor;
        private static IExternalData _data;

        public static IExternalTranslation Translations
        {
            get
            {
                if (_translations == null)
                {
                    _translations = Resources.AppModeProperty.Value != EAppMode.WorkTypeEditor ? new ReadOnlyExternalTranslation() : new ExternalTranslation();
                }
                // While an interception is active, every reader of Translations gets the
                // interceptor rather than the real store.
                return _interceptor ?? _translations;
            }
        }

        internal static IDisposable InterceptTranslations(out IExportableTranslation translations)
        {
            // When saving to external resources and the real store is writable, the caller exports
            // straight into it and no interceptor is installed.
            if (SettingsStoreBase.SaveUsingExternalResources && _translations is ExternalTranslation realTranslations)
            {
                translations = realTranslations;
            }
            else
            {
                var interceptor = new ExternalTranslationInterceptor(_translations);

                _interceptor = interceptor;
                translations = interceptor;
            }

            // Disposing always clears _interceptor, including in the branch above that never set
            // it.
            return new DisposableAction(() => _interceptor = null);
        }

        /// <summary>
        /// Chosen once on first access, as with Translations, but there is no interception path for
        /// data.
        /// </summary>
        public static IExternalData Data => _data == null ? _data = Resources.AppModeProperty.Value != EAppMode.WorkTypeEditor ? new ReadOnlyExternalData() : new ExternalData() : _data;
    }
}
