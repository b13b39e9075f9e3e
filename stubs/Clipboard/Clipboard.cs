// A small replacement for System.Windows.Forms.Clipboard, which .NET on Linux lacks: it reads and
// writes the system clipboard through SDL2, which MonoGame has already loaded and initialised.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Windows.Forms
{
    public static class Clipboard
    {
        private const string SDL = "libSDL2-2.0.so.0";

        [DllImport(SDL)]
        private static extern IntPtr SDL_GetClipboardText();

        [DllImport(SDL)]
        private static extern int SDL_SetClipboardText(byte[] text);

        [DllImport(SDL)]
        private static extern void SDL_free(IntPtr memory);

        /// <summary>
        /// The clipboard's text, or an empty string when it holds none.
        /// </summary>
        public static string GetText()
        {
            IntPtr text = SDL_GetClipboardText();
            if (text == IntPtr.Zero)
            {
                return "";
            }
            try
            {
                return Marshal.PtrToStringUTF8(text);
            }
            finally
            {
                SDL_free(text);
            }
        }

        public static void SetText(string text)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(text + "\0");
            if (SDL_SetClipboardText(utf8) != 0)
            {
                throw new InvalidOperationException("The clipboard could not be set.");
            }
        }
    }
}
