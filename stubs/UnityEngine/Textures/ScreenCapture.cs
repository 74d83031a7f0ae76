// Stand-in for Unity's ScreenCapture (UnityEngine): writes a real PNG of the blank (black) Screen.width x Screen.height screen.
using System;
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        // A relative path is relative to the project folder (the current directory). Folders are not created.
        public static void CaptureScreenshot(string filename)
        {
            int w = Screen.width, h = Screen.height;
            var pixels = new Color[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.black;
            try
            {
                File.WriteAllBytes(filename, ImageConversion.EncodePng(w, h, pixels));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message);
            }
        }
    }
}
