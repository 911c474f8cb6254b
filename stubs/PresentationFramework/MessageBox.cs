// Stand-in for WPF's System.Windows.MessageBox (PresentationFramework), which Mono lacks.
// No window can open for a console program here, so the message goes to standard error.
using System;

namespace System.Windows
{
    public static class MessageBox
    {
        /// <summary>
        /// Returns nothing, unlike WPF, which returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Console.Error.WriteLine(messageBoxText);
        }
    }
}
