using System.Drawing;

namespace DRALEDEX.Properties
{
    /// <summary>The program's pictures, embedded PNGs; blank placeholders stand where the art is missing.</summary>
    public static class Resources
    {
        public static Bitmap avatar_default { get { return Load("avatar_default"); } }
        public static Bitmap account_group { get { return Load("account_group"); } }

        /// <summary>The embedded picture DRALEDEX.Properties.{name}.png.</summary>
        internal static Bitmap Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("DRALEDEX.Properties." + name + ".png"))
                return new Bitmap(stream);
        }
    }
}
