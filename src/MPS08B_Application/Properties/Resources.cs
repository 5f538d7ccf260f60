using System.IO;

namespace MPS08B_Application.Properties
{
    /// <summary>
    /// The program's binary resources. MPS08B is the built-in firmware image, embedded from
    /// Resources/MPS08B.bin; that file is an empty placeholder, since the image is not shipped
    /// with the sources, so the firmware window leaves the built-in choice disabled.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] MPS08B
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("MPS08B_Application.Resources.MPS08B.bin"))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
