/*
 * Switches the current thread's culture and UI culture. It returns an object whose Dispose puts
 * both previous cultures back, for use in a using block.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Mimerex.API.Utils {
    public static class LanguageUtil {
        /// <summary>
        /// Dočasně změní jazyk aktuálního vlákna
        /// </summary>
        /// <param name="newLanguage"></param>
        /// <returns>IDisposable který reaguje na using</returns>
        public static IDisposable ChangeThreadLanguageTemporarily(CultureInfo newLanguage) {

            // Both cultures are captured before any change, so nested calls restore in reverse
            // order as their using blocks end.
            var prevLanguage = Thread.CurrentThread.CurrentCulture;
            var prevUILanguage = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = newLanguage;
            Thread.CurrentThread.CurrentUICulture = newLanguage;

            return new WriteBackThreadLanguage(prevLanguage, prevUILanguage);
        }

        private class WriteBackThreadLanguage : IDisposable {
            private readonly CultureInfo originalThreadCulture;
            private readonly CultureInfo originalUiCulture;

            public WriteBackThreadLanguage(CultureInfo originalThreadCulture, CultureInfo originalUiCulture){
                this.originalThreadCulture = originalThreadCulture;
                this.originalUiCulture = originalUiCulture;
            }

            public void Dispose() {
                // Writes to whichever thread runs Dispose, so it must be disposed on the thread
                // that made the change; disposing twice just sets the same values again.
                Thread.CurrentThread.CurrentCulture = originalThreadCulture;
                Thread.CurrentThread.CurrentUICulture = originalUiCulture;
            }
        }

    }
}
